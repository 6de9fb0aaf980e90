// Stand-in for the Projektanker.Icons.Avalonia icon control (the package is not served here). It does
// not draw the icon font: it shows the icon's name as short text ("xmark" for "fa-solid fa-xmark"),
// so an icon-only button can still be seen and pressed.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/Projektanker/icons.avalonia", "Projektanker.Icons.Avalonia")]
[assembly: XmlnsDefinition("https://github.com/projektanker/icons.avalonia", "Projektanker.Icons.Avalonia")]

namespace Projektanker.Icons.Avalonia;

public class Icon : TextBlock
{
    public static readonly StyledProperty<string?> ValueProperty =
        AvaloniaProperty.Register<Icon, string?>(nameof(Value));

    static Icon()
    {
        ValueProperty.Changed.AddClassHandler<Icon>((icon, e) => icon.Text = ShortName(e.NewValue as string));
    }

    public string? Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(TextBlock);

    // The last word of the value without its "fa-" prefix: "fa-solid fa-circle-xmark" gives "circle-xmark".
    private static string ShortName(string? value)
    {
        var words = (value ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        var last = words[^1];
        return last.StartsWith("fa-") ? last[3..] : last;
    }
}
