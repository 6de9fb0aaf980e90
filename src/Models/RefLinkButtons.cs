namespace IxlaTo.Models;

/// <summary>
/// A link button of a standalone installer, from a hook entry "label|link".
/// </summary>
public class RefLinkButtons(string label, string link)
{
    public string Label { get; } = label;
    public string Link { get; } = link;
}
