/*
 * Loads one project into a shared installer service and decides what the details view may offer.
 * LoadModel sets the selected project, awaits GetPluginData to fetch and sort its versions from
 * the API service, then lets LoadZipData override them with a hook-file package or a single local
 * version. It then sets the download flag from the install type, builds an HTML description
 * snippet and restarts the log. The download and install commands only delegate to
 * IInstallatorService, which holds the project, version and paths written here.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Enums;
using IxlaTo.Models;
using IxlaTo.Services;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace IxlaTo.ViewModels;

public partial class LocalizationDetailsViewModel : ViewModelBase
{
    /// <summary>
    /// The services are resolved from Ioc.Default when the view model is constructed, and
    /// GetRequiredService throws if one isn't registered.
    /// </summary>
    public ILogService LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();

    public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();

    public IAPIService APIService { get; set; } = Ioc.Default.GetRequiredService<IAPIService>();

    /// <summary>
    /// This is read once from App.IsDebug at construction and doesn't follow later changes.
    /// </summary>
    [ObservableProperty]bool isDebug = App.IsDebug;

    [ObservableProperty] ObservableCollection<PieSeries<ObservableValue>> series = new();

    [ObservableProperty] bool otherVersion;

    /// <summary>
    /// GetPluginData hands this same instance to InstallatorService.LocalizationVersions, so
    /// clearing or adding here also changes the service's version list.
    /// </summary>
    [ObservableProperty] ObservableCollection<ProjectData> _projectDatas = new();


    [ObservableProperty] string shortReadMe = "";

    [ObservableProperty] bool sideBarOpen = true;

    private object plugin {get; set;}

    int radiusSize = 30, fontSize = 22;

    /// <summary>
    /// This is async void, so callers can't await it and any exception escapes to the dispatcher.
    /// The steps run in a fixed order: the selected project, then API versions, then package
    /// overrides, then the flags.
    /// </summary>
    public async void LoadModel(Project data)
    {
        InstallatorService.GameRoot = "";
        if(data.id != 99999)
        {
            // This mutates the caller's Project, prefixing the thumbnail with the download base
            // URL. It is skipped for id 99999.
            data.hero_image = Statics.plugin_download_url + data.thumbnail;
        }

        
        // This must happen before GetPluginData, which reads SelectedProject.status to set
        // IsInstallable.
        InstallatorService.SelectedProject = data;

        await GetPluginData(data);

        LoadZipData(data);

        // With no selected version, both actions are disabled and the method returns early, so the
        // readme and the log from the previous project stay as they are.
        if(InstallatorService.SelectedProjectData == null)
        {
            InstallatorService.IsDownloadable = false;
            InstallatorService.IsInstallable = false;

            
            return;
        }
        // This runs after LoadZipData and looks only at the install type: patch and patch_insert
        // versions are never downloadable, and every other type is. The single | evaluates both
        // comparisons, which is harmless for bools.
        if (InstallatorService.SelectedProjectData.install_type == Enums.InstallType.patch | InstallatorService.SelectedProjectData.install_type == Enums.InstallType.patch_insert)
        {
            InstallatorService.IsDownloadable = false;
        }
        else
        {
            InstallatorService.IsDownloadable = true;

        }


        ShortReadMeMethod(data.story);
       
        InitLog();
    }

    /// <summary>
    /// Null or empty text becomes a fixed fallback. Text over 100 characters is cut, so a
    /// 150-character story becomes 100 characters plus "...", 103 in all. The result is wrapped in
    /// a white div, and p tags become div tags.
    /// </summary>
    private void ShortReadMeMethod(string readme)
    {
        if (readme?.Length > 100)
        {
            ShortReadMe = readme.Substring(0, 100) + "...";
        }
        else
        {
            ShortReadMe = readme;
        }

        ShortReadMe = string.IsNullOrEmpty(ShortReadMe) ? "Žádný další info" : ShortReadMe;
        ShortReadMe = "<div style='color:#FFFFFF'>" + ShortReadMe + "</div>";
        ShortReadMe = ShortReadMe.Replace("<p>", "<div>").Replace("</p>", "</div>");

    }

    private void LoadZipData(Project data)
    {
        // When the hook file exists, the method always returns after reading it, so the
        // local-installer branch below is reached only without the hook.
        string hook = System.IO.Path.Combine(Statics.application_root, "Installer.hook");

        if (System.IO.File.Exists(hook))
        {
            // Invalid JSON makes Deserialize throw. A JSON null yields null, which skips the
            // standalone setup.
            InstallerModel? zipInfo = JsonSerializer.Deserialize<InstallerModel>(System.IO.File.ReadAllText(hook));
            if (data.id == 99998 && zipInfo != null)
            {
                InstallatorService.IsStandaloneInstaller = true;
                InstallatorService.IsDownloadable = false;

                // This replaces the selected project with one built from the hook. The caller's
                // Project keeps its earlier values.
                InstallatorService.SelectedProject = new Project
                {
                    name = zipInfo.name,

                    status = "3",
                    story = zipInfo.title_read_me,

                    thumbnail = zipInfo.image_hero
                };


                ShortReadMeMethod(zipInfo.title_read_me);
                InstallatorService.PathToZip = System.IO.Path.Combine(Statics.application_root, zipInfo.data_file);

                ProjectData projectData = new ProjectData
                {
                    id = 99999,
                    exe_name = "",
                    version = zipInfo.version ?? "1.0",
                    updated_at = DateTime.Parse(zipInfo.release_date),
                };

                

                // The list isn't cleared first, so this entry follows any versions GetPluginData
                // loaded, and FirstOrDefault returns the list's first item.
                ProjectDatas.Add(projectData);

                InstallatorService.SelectedProjectData = ProjectDatas?.FirstOrDefault();
            }


            return;
        }


        //LocalFile



        if (data.id == 99999)
        {
            InstallatorService.IsLocalInstaller = true;
            InstallatorService.IsInstallable = true;
            InstallatorService.IsDownloadable = false;


          

            // The API versions are discarded, leaving exactly one version, "1.0", which becomes
            // the selection.
            ProjectDatas.Clear();

            ProjectData projectData = new ProjectData();
            projectData.version = "1.0";

           

            ProjectDatas.Add(projectData);

            InstallatorService.SelectedProjectData = ProjectDatas?.FirstOrDefault();
        }
        else
        {
            InstallatorService.IsLocalInstaller = false;
        }
    }

    private void InitLog()
    {
        // LogItems belongs to the shared log service, so clearing it drops entries from any
        // previously shown project.
        LogService.LogItems.Clear();

        Logger("Manager", nameof(InitLog), LogLevel.INFO, $"Details pro lokalizaci ke hře {InstallatorService.SelectedProject.name}", null);
   
    }

    //== SAVE && DOWNLOAD - SELECTED LOCALIZATION =========================================================

    [RelayCommand]
    private async Task<bool> DownloadAndSaveFile(string onlyDownload) => await InstallatorService.DownloadAndSaveFile(bool.Parse(onlyDownload));


    //== INSTALL Plugin ======================================================================

    [RelayCommand]
    private async Task InstallPlugin() => await InstallatorService.InstallLocalization();

    private async Task<(bool, string)> DownloadPlugin() => await InstallatorService.DownloadLocalization();


    public async Task GetPluginData(Project project)
    {


        Series.Clear();
        ProjectDatas.Clear();
        // If the API returns null, the previous SelectedProjectData stays in the service.
        List<ProjectData> list = await APIService.ProjectDatas(project.id);
        if (list != null)
        {

            // The displayed list is sorted by id, highest first.
            List<ProjectData>? sortedList = list?.OrderByDescending(d => d.id).ToList();

            foreach (ProjectData item in sortedList)
            {
                ProjectDatas.Add(item);
            }
            
            InstallatorService.LocalizationVersions = ProjectDatas;
            // This selects from the unsorted API list. If the API returns ids 3, 7, 5, the view
            // shows 7, 5, 3 and the selection is id 5.
            InstallatorService.SelectedProjectData = list?.LastOrDefault();
        }

        //zatim pro vsechny verze
        if (InstallatorService.SelectedProject.status == "VEŘEJNÁ VERZE" || InstallatorService.SelectedProject.status == "OPEN BETA")
        {
            InstallatorService.IsInstallable = true;
        }
        else
        {
            InstallatorService.IsInstallable = false;
        }


        LoadChart();
    }

    private void LoadChart()
    {
    }

    void SetStyle(string name, PieSeries<ObservableValue> series, int percent)
    {
        series.Name = name;
        series.Fill = Statics.GetProjectStateSolidColorPaint(percent);

        series.DataLabelsPaint = new SolidColorPaint(SKColors.Red);
        series.DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Outer;
        series.DataLabelsFormatter = point => $"{point.Coordinate.PrimaryValue}% {point.Context.Series.Name}";

        series.InnerRadius = radiusSize;
        series.RelativeOuterRadius = 8;
        series.RelativeInnerRadius = 8;

        
    }


    //== CONTROL MENUS == ============================================================

    [RelayCommand]
    private void SideBarToggle()
    {
        // The default value is true, so the first toggle closes the sidebar.
        SideBarOpen = !SideBarOpen;
    }



    //== LOGGER ===================================================

    private void Logger(string projectName, string subOrfunctionName, LogLevel logLevel, string MSG, Exception? ex = null)
    {
        

        // The project name is kept only when it equals "Manager"; any other value is replaced by the
        // function name. The timestamp uses day.month.year and a 24-hour time
        // inside # marks.
        LogModel logModel = new LogModel
        {
            ProjectName = projectName == "Manager" ? "Manager" : subOrfunctionName,
            Message = MSG,
            LogLevel = logLevel,
            LogLevelMsg = logLevel.ToString(),
            TimeStamp = $"# {DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")} #",
            Exception = ex
        };

        LogService.LogManager(logModel);
    }
}
