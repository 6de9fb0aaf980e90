/*
 * Code-behind that only loads the donation page markup, whose compiled bindings expect a
 * DonationPageViewModel as data context.
 */
using Avalonia.Controls;

namespace IxlaTo.Views
{
    public partial class DonationPageView : UserControl
    {
        public DonationPageView()
        {
            // Builds the controls declared in the markup; the named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
