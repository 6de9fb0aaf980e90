/*
 * Code-behind that only loads the donation panel's markup.
 */
using Avalonia.Controls;
namespace IxlaTo.Views;

public partial class DonationBlockView : UserControl
{
    public DonationBlockView()
    {
        // The markup also creates the view model the bindings use.
        InitializeComponent();
    }
}
