/*
 * Code-behind for the FAQ view; it only loads its markup.
 */
using Avalonia.Controls;

namespace IxlaTo.Views;

public partial class FaqView : UserControl
{
    public FaqView()
    {
        InitializeComponent();
    }
}
