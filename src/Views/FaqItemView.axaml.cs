/*
 * Code-behind that loads the markup, binding Question to the header and rendering Answer as HTML.
 */
using Avalonia.Controls;

namespace IxlaTo.Views;

public partial class FaqItemView : UserControl
{
    public FaqItemView()
    {
        InitializeComponent();
    }
}
