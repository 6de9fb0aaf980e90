/*
 * Loads a bundled installer description into the shared installer service, so the button and hero
 * view models can read it once they are built. LoadModel clears the game folder, copies buttons,
 * links and tags, and builds one Project and one ProjectData from the description. It also points
 * the archive path at the bundled data file and restarts the log. LoadZipData must run before
 * InitLog, because InitLog reads the project name that LoadZipData sets. The class also holds the
 * sidebar toggle and the styling for pie chart series.
 */
using System.Net.Http;
using System.IO;
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using System.Collections.Generic;
using SkiaSharp;
using IxlaTo.Models;
using IxlaTo.Enums;
using IxlaTo.Services;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using Avalonia.Threading;
using Avalonia.Controls;
using MsBox.Avalonia.Enums;
using System.Collections.ObjectModel;
using Avalonia.Media.Imaging;
using System.IO.Compression;
using IxlaTo.ViewModels.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace IxlaTo.ViewModels
{
    public partial class StandaloneLocalizationDetailsViewModel : ViewModelBase
    {
        [ObservableProperty] UCButtonsViewModel _ButtonVm;
        /// <summary>
        /// Copied from App.IsDebug once, when the view model is built.
        /// </summary>
        [ObservableProperty] private bool isDebug = App.IsDebug;


        [ObservableProperty] ObservableCollection<PieSeries<ObservableValue>> series = new();


        // Property for storing the radius size
        private int radiusSize = 30;
        private int fontSize = 22;

        [ObservableProperty]
        private bool sideBarOpen = true;

        object plugin { get; set; }

        public ILogService LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();
        public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();

        public async void LoadModel(InstallerModel data)
        {
            // Clearing the game folder keeps a folder picked for an earlier installer from
            // carrying over, so the user has to choose it again through the folder browser.
            InstallatorService.GameRoot = "";
            LoadZipData(data);
            InitLog();
        }
        private void LoadZipData(InstallerModel data)
        {
            // UCHeroViewModel reads this flag to turn off downloading and to offer the bundled
            // version, which can always be installed.
            InstallatorService.IsStandaloneInstaller = true;
            InstallatorService.IsInstallable = true;
            InstallatorService.RefButtons.Clear();
            InstallatorService.RefLinks.Clear();
            InstallatorService.Tags.Clear();

            try
            {
                foreach (var item in data.buttons)
                {
                    // Each entry is expected as "label|link", so "A|B" becomes the button ("A",
                    // "B"). An entry without "|" throws when split[1] is read. The catch below
                    // then logs it and skips the remaining buttons and all links.
                    var split = item.Split("|");
                    var button = new RefLinkButtons(split[0], split[1]);
                    InstallatorService.RefButtons.Add(button);
                }

                foreach (var item in data.links)
                {
                    
                    InstallatorService.RefLinks.Add(item);
                }
            }
            catch (Exception e)
            {
                LogService.LogManager(new LogModel() { ProjectName = "Manager", LogLevel = LogLevel.ERROR, Message = e.Message, LogLevelMsg = LogLevel.ERROR.ToString() });
            }

            string content = data.title_read_me;
            string readMeFile = Path.Combine(Statics.application_root, data.title_read_me);
            // The readme text is read from a file only when it starts with "./" and that path,
            // relative to the application root, exists. Otherwise the string itself is used as the readme.
            if (data.title_read_me.StartsWith("./") && File.Exists(readMeFile))
            {
                content = File.ReadAllText(readMeFile);
            }

            //Selected project

            InstallatorService.SelectedProject = new Project()
            {
                name = data.name,
                status = "NEVIM",
                story = content,
                thumbnail = data.image_cover,
                hero_image = data.image_hero,
                install_tutorial = content,
            };

            // If data_file is an absolute path, Path.Combine returns it unchanged and ignores the
            // application root.
            InstallatorService.PathToZip = Path.Combine(Statics.application_root, data.data_file);

            //Selected project data
            var projectData = new ProjectData()
            {
                id = 99999,
                exe_name = "",
                version = data.version ?? "1.0",
                updated_at = DateTime.TryParse(data.release_date, out var releaseDate) ? releaseDate : default,
                install_type = (InstallType)data.install_type,
                size = data.size_mb
            };
            // A null tag list is treated as empty. Tags, like buttons and links, replace those of an
            // earlier installer in the service's collections.
            foreach (var item in data.tags ?? new List<string>())
            {
                InstallatorService.Tags.Add(item);
            }
            InstallatorService.SelectedProjectData = projectData;
        }

        private void InitLog()
        {
            // Earlier entries are dropped, so the log shows only this installer's actions.
            LogService.LogItems.Clear();
            Logger("Manager", "InitLog", LogLevel.INFO, $"Details pro lokalizaci ke hře {InstallatorService.SelectedProject.name}");
        }
        private void LoadChart()
        {
        }
        /// <summary>
        /// The fill colour comes from percent. Each label shows the value and the series name, so a
        /// point of 40 in series "X" reads "40% X".
        /// </summary>
        private void SetStyle(string name, PieSeries<ObservableValue> series, int percent)
        {
            series.Name = name;
            series.Fill = Statics.GetProjectStateSolidColorPaint(percent);

            series.DataLabelsPaint = new SolidColorPaint(SKColors.Red);
            series.DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Middle;
            series.DataLabelsFormatter = point => $"{point.Coordinate.PrimaryValue}% {point.Context.Series.Name}";
            // Use the property for radius size
            series.InnerRadius = radiusSize;
            series.RelativeOuterRadius = 8;
            series.RelativeInnerRadius = 8;

        }

        [RelayCommand]
        void SideBarToggle() => SideBarOpen = !SideBarOpen;

        /// <summary>
        /// The project name is kept only when it is "Manager". For anything else, subOrfunctionName
        /// is stored as the project name.
        /// </summary>
        private void Logger(string projectName, string subOrfunctionName, LogLevel logLevel, string MSG, Exception ex = null)
        {
            var log = new LogModel()
            {
                ProjectName = projectName == "Manager" ? "Manager" : subOrfunctionName,
                Message = MSG,
                LogLevel = logLevel,
                LogLevelMsg = logLevel.ToString(),
                TimeStamp = DateTime.Now.ToString("# dd.MM.yyyy HH:mm:ss #"),
                Exception = ex
            };
            LogService.LogManager(log);
        }
    }
}
