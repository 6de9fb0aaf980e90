/*
 * Builds the panel's controls and, at run time only, binds them to a view model resolved from the
 * service container.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.ViewModels.Controls;

namespace IxlaTo.Views.Controls;

public partial class UCLoggerView : UserControl
{
    public UCLoggerView()
    {
        InitializeComponent();
        // Skipped in the designer, where the service lookup throws if no provider has been
        // configured.
        if (Design.IsDesignMode) return;
        DataContext = Ioc.Default.GetRequiredService<UCLoggerViewModel>();
    }
}
