/*
 * Code-behind for the projects screen: it builds the layout from the XAML, exposes a string styled
 * property, and switches a hovered Border's background between light grey and transparent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using IxlaTo.Models;
using IxlaTo.ViewModels;

namespace IxlaTo.Views;

public partial class LocalizationsView : UserControl
{
    public static readonly StyledProperty<string> SearchItemProperty =
        AvaloniaProperty.Register<LocalizationsView, string>(nameof(SearchItem), defaultValue: "");

    public LocalizationsView()
    {
        // Must run first, since it creates the child controls from the markup.
        InitializeComponent();
    }

    public string SearchItem
    {
        get => GetValue(SearchItemProperty);
        set => SetValue(SearchItemProperty, value);
    }

    /// <summary>
    /// Senders that are not a Border are ignored.
    /// </summary>
    private void OnPointerEnter(object? sender, PointerEventArgs e)
    {
        if (sender is Border border)
        {
            border.Background = Avalonia.Media.SolidColorBrush.Parse("#DDDDDD");
        }
    }

    /// <summary>
    /// Undoes the grey set on pointer entry by making the background transparent again.
    /// </summary>
    private void OnPointerLeave(object? sender, PointerEventArgs e)
    {
        if (sender is Border border)
        {
            border.Background = Avalonia.Media.SolidColorBrush.Parse("Transparent");
        }
    }
}
