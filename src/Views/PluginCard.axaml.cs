/*
 * Shows the project title and progress bars while the pointer is over the card's root grid, and
 * hides them when it leaves. The two named XAML elements start hidden and are toggled together.
 * ShowOverlay only gates showing them.
 */
using Avalonia.Controls;
using Avalonia.Input;
using IxlaTo.ViewModels;

namespace IxlaTo.Views;

public partial class PluginCard : UserControl
{
    private Window? floatingContent;


    public PluginCard()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Controls visibility of the content overlay. When false, overlay will not be shown on hover.
    /// Default: true
    /// </summary>
    public static readonly Avalonia.StyledProperty<bool> ShowOverlayProperty =
        Avalonia.AvaloniaProperty.Register<PluginCard, bool>(nameof(ShowOverlay), defaultValue: true);

    public bool ShowOverlay
    {
        get => GetValue(ShowOverlayProperty);
        set => SetValue(ShowOverlayProperty, value);
    }

    private void Grid_PointerEntered(object? sender, PointerEventArgs e)
    {
        if (progressStackPanel != null && ShowOverlay == true)
        {
            this.progressStackPanel.IsVisible = true;
            this.progressTitle.IsVisible = true;
        }
    }

    private async void Grid_PointerExited(object? sender, PointerEventArgs e)
    {
        // Hiding ignores ShowOverlay, so if it is turned off while the card is hovered, the
        // overlay still closes when the pointer leaves.
        if (progressStackPanel != null)
        {
            this.progressStackPanel.IsVisible = false;
            this.progressTitle.IsVisible = false;
        }
    }
}
