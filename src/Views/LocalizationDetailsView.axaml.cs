/*
 * Code-behind that only loads its markup; pane state and toggling come from view-model bindings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace IxlaTo.Views;

public partial class LocalizationDetailsView : UserControl
{

    public LocalizationDetailsView()
    {
        InitializeComponent();

    }
}
