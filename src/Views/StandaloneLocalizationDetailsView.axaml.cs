/*
 * Code-behind with no logic of its own; its constructor only builds the XAML-defined layout.
 */
using Avalonia.Controls;

namespace IxlaTo.Views
{
    public partial class StandaloneLocalizationDetailsView : UserControl
    {
        public StandaloneLocalizationDetailsView()
        {
            InitializeComponent();
        }
    }
}
