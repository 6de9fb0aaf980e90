/*
 * Backs the hero panel. When it is built, it reads the selected project from the installer
 * service, makes a short readme from it, and sets whether downloading is offered. Its commands
 * pass install, uninstall and download straight to the service.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Enums;
using IxlaTo.Models;
using IxlaTo.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace IxlaTo.ViewModels.Controls;

public partial class UCHeroViewModel : ViewModelBase
{
    public ILogService LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();
    public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();



    private ObservableCollection<ProjectData> _Plugins = new ObservableCollection<ProjectData>();

    [ObservableProperty] private string _ShortReadMe;

    public UCHeroViewModel()
    {
        // With no selected project, nothing is set up, and IsDownloadable keeps whatever value it
        // had.
        if (InstallatorService.SelectedProject != null)
        {
            ShortReadMe = Statics.ShortReadMeMethod(InstallatorService.SelectedProject.install_tutorial);
            // A standalone installer offers only its bundled version. That version is added to
            // LocalizationVersions each time this view model is built, so building it twice lists
            // it twice.
            if (InstallatorService.IsStandaloneInstaller)
            {
                InstallatorService.IsDownloadable = false;
                InstallatorService.LocalizationVersions.Add(InstallatorService.SelectedProjectData);
            }
            else if (InstallatorService.IsLocalInstaller)
            {
                InstallatorService.IsDownloadable = true;
            }
            else
            {
                InstallatorService.IsDownloadable = true;
            }
        }
    }

    [RelayCommand]
    private async Task InstallPlugin()
    {

        await InstallatorService.InstallLocalization();
    } 

    [RelayCommand]
    private async Task UnInstallPlugin()
    {
        await InstallatorService.UnInstallLocalization();
        
    }

    [RelayCommand]
    async Task<bool> DownloadAndSaveFile(string onlyDownload) => await InstallatorService.DownloadAndSaveFile(bool.Parse(onlyDownload));

}
