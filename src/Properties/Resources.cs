using System.IO;

namespace IxlaTo.Properties;

/// <summary>
/// The xdelta3 programs that FilePatcher writes out and runs. The build embeds the machine's own
/// xdelta3 as xdelta3_x64_linux; no Windows or macOS binary is embedded, so those two are empty.
/// </summary>
public static class Resources
{
    public static byte[] xdelta3_x86_64_win => Read(nameof(xdelta3_x86_64_win));

    public static byte[] xdelta3_x64_linux => Read(nameof(xdelta3_x64_linux));

    public static byte[] xdelta3_mac => Read(nameof(xdelta3_mac));

    private static byte[] Read(string name)
    {
        using var stream = typeof(Resources).Assembly.GetManifestResourceStream(name);
        if (stream == null)
            return [];
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }
}
