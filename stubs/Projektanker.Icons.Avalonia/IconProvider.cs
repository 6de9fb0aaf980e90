// Stand-in for the Projektanker.Icons.Avalonia icon registry (the package is not served here): it
// keeps the providers the program registers; the stand-in Icon draws names, not glyphs.
using System.Collections.Generic;

namespace Projektanker.Icons.Avalonia
{
    public class IconProvider
    {
        public static IconProvider Current { get; } = new();

        public List<object> Providers { get; } = new();

        public IconProvider Register<TProvider>() where TProvider : new()
        {
            Providers.Add(new TProvider());
            return this;
        }
    }
}

namespace Projektanker.Icons.Avalonia.FontAwesome
{
    public class FontAwesomeIconProvider
    {
    }
}
