/*
 * Declares the shared installer state and its four operations, with change notifications so that
 * bound views update.
 */
using IxlaTo.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace IxlaTo.Services;

/// <summary>
/// The shared state of the selected localization and the work done on it; views bind to it.
/// </summary>
public interface IInstallatorService : INotifyPropertyChanged
{
    string GameRoot { get; set; }
    bool IsAppOnline { get; set; }
    bool IsStandaloneInstaller { get; set; }
    bool IsLocalInstaller { get; set; }
    bool IsInstallable { get; set; }
    bool IsDownloadable { get; set; }
    bool IsDonationBarVisible { get; set; }
    string InstallProgress { get; set; }
    int InstallProgressPercent { get; set; }
    Project SelectedProject { get; set; }
    ProjectData SelectedProjectData { get; set; }
    ObservableCollection<ProjectData> LocalizationVersions { get; set; }
    List<TenantData> Tenants { get; set; }
    /// <summary>
    /// This is the package used in place of a download when the installer is local or standalone.
    /// </summary>
    string PathToZip { get; set; }
    /// <summary>
    /// It is read-only and comes from SelectedProject; the implementation gives null until a
    /// project is chosen.
    /// </summary>
    string ProjectName { get; }
    ObservableCollection<RefLinkButtons> RefButtons { get; }
    ObservableCollection<string> RefLinks { get; }
    ObservableCollection<string> Tags { get; }

    /// <summary>
    /// Downloads the selected version and installs it unless onlyDownload is set; the result tells
    /// whether the download worked.
    /// </summary>
    Task<bool> DownloadAndSaveFile(bool onlyDownload);
    /// <summary>
    /// Gives success together with either the saved path or the error message.
    /// </summary>
    Task<(bool, string)> DownloadLocalization();
    Task InstallLocalization();
    Task UnInstallLocalization();
}
