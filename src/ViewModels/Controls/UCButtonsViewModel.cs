/*
 * Shows the link buttons stored in the installer service and opens a button's link when it is
 * pressed.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Enums;
using IxlaTo.Models;
using IxlaTo.Services;

namespace IxlaTo.ViewModels.Controls;

public partial class UCButtonsViewModel : ViewModelBase
{
    public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();
    [ObservableProperty] bool _IsVisible;

    public UCButtonsViewModel()
    {
        // Visibility is decided once, in the constructor, so the buttons must already be loaded
        // into the service when this view model is created.
        if (InstallatorService.RefButtons.Count > 0)
        {
            IsVisible = true;
        }

    }

    [RelayCommand]
    public void GoToLink(RefLinkButtons link)
    {
        // Only the button's Link text is passed on, not its label.
        Statics.OpenLinkOrUrl(link.Link);

    }

}
