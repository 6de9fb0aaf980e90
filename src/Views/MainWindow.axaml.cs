/*
 * Wires the custom title bar's minimize, maximize and close buttons to window state changes, since
 * the window is drawn without system chrome.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace IxlaTo.Views;

public partial class MainWindow : Window
{
    private Button closeButton;
    private Button minimizeButton;
    private Button maximizeButton;

    public MainWindow()
    {
        InitializeComponent();
        // These names must match the x:Name values in the XAML, or the event wiring below fails;
        // the buttons exist on every platform, and only their row is hidden off Windows.
        minimizeButton = this.FindControl<Button>("MinimizeButton");
        maximizeButton = this.FindControl<Button>("MaximizeButton");
        closeButton = this.FindControl<Button>("CloseButton");

        minimizeButton.Click += MinimizeWindow;
        maximizeButton.Click += MaximizeWindow;
        closeButton.Click += CloseWindow;
    }

    private void CloseWindow(object? sender, RoutedEventArgs e)
    {
        ((Window)VisualRoot).Close();
    }

    private void MaximizeWindow(object? sender, RoutedEventArgs e)
    {
        var window = ((Window)VisualRoot);

        // Any state other than Normal, Maximized included, goes back to Normal.
        if (window.WindowState == WindowState.Normal)
        {
            window.WindowState = WindowState.Maximized;
        }
        else
        {
            window.WindowState = WindowState.Normal;
        }
    }

    private void MinimizeWindow(object? sender, RoutedEventArgs e)
    {
        ((Window)VisualRoot).WindowState = WindowState.Minimized;
    }
}
