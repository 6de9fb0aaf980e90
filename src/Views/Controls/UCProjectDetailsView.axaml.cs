/*
 * Builds the project details panel and, outside the designer, gives it the view model from the
 * shared service container as its data context.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.ViewModels.Controls;

namespace IxlaTo.Views.Controls;
public partial class UCProjectDetailsView : UserControl {
    public UCProjectDetailsView() {
        InitializeComponent();
        // The designer skips the container lookup, which would throw if the view model were not
        // registered.
        if (!Avalonia.Controls.Design.IsDesignMode) {
            DataContext = Ioc.Default.GetRequiredService<UCProjectDetailsViewModel>();
        }
    }
}
