using CommunityToolkit.Mvvm.ComponentModel;
using IxlaTo.Enums;
using IxlaTo.Helpers;
using IxlaTo.Models;
using IxlaTo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace IxlaTo.Services;

/// <summary>
/// Holds the selected localization, its versions, the game folder and the package, and downloads,
/// installs and uninstalls it. Every step goes to the log and the progress bar.
/// </summary>
public partial class InstallatorService : ObservableObject, IInstallatorService
{
    private readonly ILogService _log;

    public InstallatorService(ILogService log)
    {
        _log = log;
    }

    [ObservableProperty] private string gameRoot = "";
    [ObservableProperty] private bool isAppOnline;
    [ObservableProperty] private bool isStandaloneInstaller;
    [ObservableProperty] private bool isLocalInstaller;
    [ObservableProperty] private bool isInstallable;
    [ObservableProperty] private bool isDownloadable;
    [ObservableProperty] private bool isDonationBarVisible = true;
    [ObservableProperty] private string installProgress = "";
    [ObservableProperty] private int installProgressPercent;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ProjectName))] private Project selectedProject;
    [ObservableProperty] private ProjectData selectedProjectData;
    [ObservableProperty] private ObservableCollection<ProjectData> localizationVersions = new();
    [ObservableProperty] private List<TenantData> tenants = new();
    [ObservableProperty] private string pathToZip = "";

    public string ProjectName => SelectedProject?.name;

    public ObservableCollection<RefLinkButtons> RefButtons { get; } = new();

    public ObservableCollection<string> RefLinks { get; } = new();

    public ObservableCollection<string> Tags { get; } = new();

    /// <summary>
    /// Saves the selected version's package into the Downloads folder and gives its path, or false
    /// and the error.
    /// </summary>
    public async Task<(bool, string)> DownloadLocalization()
    {
        var fileName = Statics.FixTheDownloadName(SelectedProject.name, SelectedProjectData.version);
        var progress = new Progress<(string URL, double Percent)>(p => ShowProgress("Stahování", (int)p.Percent));
        try
        {
            var path = await new PluginDownloader().DownloadFilesWithProgressAsync(SelectedProjectData.file_path, fileName, progress);
            Log(LogLevel.INFO, $"Lokalizace byla stažena do {path}.");
            return (true, path);
        }
        catch (Exception ex)
        {
            Log(LogLevel.ERROR, $"Stažení lokalizace selhalo: {ex.Message}", ex);
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Downloads the package and, unless onlyDownload, installs it into the game folder.
    /// </summary>
    public async Task<bool> DownloadAndSaveFile(bool onlyDownload)
    {
        if (!onlyDownload && !HasGameRoot())
            return false;
        var (downloaded, package) = await DownloadLocalization();
        if (downloaded && !onlyDownload)
            await Install(package);
        return downloaded;
    }

    public async Task InstallLocalization()
    {
        if (HasGameRoot() && await Package() is { } package)
            await Install(package);
    }

    public async Task UnInstallLocalization()
    {
        if (HasGameRoot() && await Package() is { } package)
            await Apply("Odinstalace", progress => new PluginUnInstaller(GameRoot).InstallLocalization(package, SelectedProjectData.install_type, GameRoot, progress));
    }

    /// <summary>
    /// A local ZIP or a standalone installer uses PathToZip; an online project's package is downloaded
    /// first. Null when that download failed.
    /// </summary>
    private async Task<string> Package()
    {
        if (IsLocalInstaller || IsStandaloneInstaller)
            return PathToZip;
        var (downloaded, package) = await DownloadLocalization();
        return downloaded ? package : null;
    }

    private Task Install(string package) =>
        Apply("Instalace", progress => new PluginInstaller(GameRoot).InstallLocalization(package, SelectedProjectData.install_type, GameRoot, progress));

    /// <summary>
    /// Runs an installer with a progress that reports to the log and the bar, then opens the read-me
    /// it returns.
    /// </summary>
    private async Task Apply(string label, Func<IProgress<(LogLevel, int, string)>, Task<string>> run)
    {
        var progress = new Progress<(LogLevel Level, int Percent, string Message)>(p =>
        {
            ShowProgress(label, p.Percent);
            Log(p.Level, p.Message);
        });
        string readMe;
        try
        {
            readMe = await run(progress);
        }
        catch (Exception ex)
        {
            // A step that the installer does not catch ends the run; the log says why.
            Log(LogLevel.ERROR, $"{label} skončila chybou: {ex.Message}", ex);
            return;
        }
        if (!string.IsNullOrEmpty(readMe))
            new ReadMeMoreView(SelectedProject.name, readMe).Show(App.MainWindow);
    }

    private bool HasGameRoot()
    {
        if (!string.IsNullOrEmpty(GameRoot))
            return true;
        Log(LogLevel.ERROR, "Nejdříve vyber cestu ke hře.");
        return false;
    }

    private void ShowProgress(string label, int percent)
    {
        InstallProgressPercent = percent;
        InstallProgress = $"{label}.. ({percent}%)";
    }

    private void Log(LogLevel level, string message, Exception ex = null) =>
        _log.LogManager(new LogModel { ProjectName = "Manager", Message = message, LogLevel = level, LogLevelMsg = level.ToString(), Exception = ex });
}
