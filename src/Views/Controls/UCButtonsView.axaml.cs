/*
 * Code-behind that gives the buttons control a fresh view model from the container.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.ViewModels.Controls;

namespace IxlaTo.Views.Controls;

public partial class UCButtonsView : UserControl
{
    public UCButtonsView()
    {
        InitializeComponent();
        // This is skipped in the designer, so the preview resolves no services.
        if (!Design.IsDesignMode)
            DataContext = Ioc.Default.GetRequiredService<UCButtonsViewModel>();
    }
}
