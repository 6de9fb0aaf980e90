/*
 * Builds the panel from its markup and, except in the designer, binds it to a
 * UCBrowseZIPFileViewModel taken from Ioc.Default.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.ViewModels.Controls;

namespace IxlaTo.Views.Controls;

public partial class UCBrowseZIPFileView : UserControl
{
    public UCBrowseZIPFileView()
    {
        InitializeComponent();
        if (!Design.IsDesignMode)
        {
            // GetRequiredService throws if no UCBrowseZIPFileViewModel is registered.
            this.DataContext = Ioc.Default.GetRequiredService<UCBrowseZIPFileViewModel>();
        }
    }
}
