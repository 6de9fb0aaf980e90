/*
 * Builds the hero panel's XAML tree, then, outside the designer, binds it to a view model taken
 * from the shared service container.
 */
using Avalonia.Controls;
using IxlaTo.ViewModels.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace IxlaTo.Views.Controls;
public partial class UCHeroView : UserControl {
    public UCHeroView() {
        InitializeComponent();
        // GetRequiredService throws when the view model cannot be resolved, so design previews
        // skip this lookup.
        if (!Avalonia.Controls.Design.IsDesignMode)
            DataContext = Ioc.Default.GetRequiredService<UCHeroViewModel>();
    }
}
