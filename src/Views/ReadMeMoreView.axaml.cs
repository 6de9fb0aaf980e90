/*
 * Code-behind for a window whose second constructor fills the title, heading and HTML panel from a
 * game name and an HTML fragment.
 */
using Avalonia.Controls;
using TheArtOfDev.HtmlRenderer.Avalonia;

namespace IxlaTo.Views;

public partial class ReadMeMoreView : Window
{
    public ReadMeMoreView()
    {
        InitializeComponent();
    }

    public ReadMeMoreView(string GameName, string HtmlContent)
    {
        InitializeComponent();
        Title                = "Více o projektu " + GameName;
        txtGameName.Text     = "Čti více o " + GameName;
        // Wrapping the fragment in a div makes its text white by default.
        txtHtmlContent.Text = "<div style='color: #FFFFFF'>" + HtmlContent + "</div>";
    }
}
