/*
 * Code-behind that builds the links panel and, outside the designer, takes its view model from the
 * app-wide service container.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.ViewModels.Controls;

namespace IxlaTo.Views.Controls
{
    public partial class UCLinksView : UserControl
    {
        public UCLinksView()
        {
            InitializeComponent();
            // GetRequiredService throws when UCLinksViewModel is unregistered, so the lookup is
            // skipped in design mode.
            if (!Avalonia.Controls.Design.IsDesignMode)
                DataContext = Ioc.Default.GetRequiredService<UCLinksViewModel>();
        }
    }
}
