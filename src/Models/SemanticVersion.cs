namespace IxlaTo.Models;

/// <summary>
/// A major.minor.patch version, as version.json holds it ({"major":1,"minor":2,"patch":3}).
/// </summary>
public class SemanticVersion(int major, int minor, int patch)
{
    public int major { get; set; } = major;
    public int minor { get; set; } = minor;
    public int patch { get; set; } = patch;

    /// <summary>
    /// Reads the first three numbers of a dotted version, such as a file version "1.2.3.0"; a missing
    /// or unreadable part counts as 0.
    /// </summary>
    public SemanticVersion Parse(string version)
    {
        var parts = (version ?? "").Split('.');
        int Part(int i) => parts.Length > i && int.TryParse(parts[i], out var value) ? value : 0;
        return new SemanticVersion(Part(0), Part(1), Part(2));
    }

    private static int Compare(SemanticVersion a, SemanticVersion b) =>
        a.major != b.major ? a.major.CompareTo(b.major) : a.minor != b.minor ? a.minor.CompareTo(b.minor) : a.patch.CompareTo(b.patch);

    public static bool operator >(SemanticVersion a, SemanticVersion b) => Compare(a, b) > 0;

    public static bool operator <(SemanticVersion a, SemanticVersion b) => Compare(a, b) < 0;

    public override string ToString() => $"{major}.{minor}.{patch}";
}
