/*
 * Builds the XAML layout, then at runtime takes its view model from the shared service container
 * so the bindings have data.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Avalonia.Controls;
using IxlaTo.ViewModels.Controls;

namespace IxlaTo.Views.Controls
{
    public partial class UCBrowseFileView : UserControl
    {
        public UCBrowseFileView()
        {
            InitializeComponent();

            // The designer preview skips the container; at runtime, GetRequiredService throws if
            // the view model isn't registered.
            if(!Avalonia.Controls.Design.IsDesignMode){
                DataContext = Ioc.Default.GetRequiredService<UCBrowseFileViewModel>();
            }
        }

    }
}
