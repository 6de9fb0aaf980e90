/*
 * View model that fills a searchable list of projects from the API service when online and always
 * appends a local-archive entry. LoadData fills the displayed list, then copies it into a backup
 * list. Search, clear and refresh rebuild the displayed list from that backup, so the backup must
 * hold the full set before filtering works.
 */
using Avalonia.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Models;
using IxlaTo.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxlaTo.ViewModels
{
    public partial class LocalizationsViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved from the default Ioc container when the object is created; GetRequiredService
        /// throws if nothing is registered.
        /// </summary>
        public IAPIService ApiService { get; set; } = Ioc.Default.GetRequiredService<IAPIService>();
        public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();

        [ObservableProperty]
        private ObservableCollection<Project> localizationList = [];
        [ObservableProperty]
        private List<Project> localizationListBackup = [];

        [ObservableProperty]
        private string searchGameFilter = "";

        public LocalizationsViewModel()
        {
            // LoadData is not awaited, so the list fills in after the constructor has already
            // returned.
            LoadData();
        }

        [RelayCommand]
        public async void SearchGame(string search = "")
        {
            SearchGameFilter = search;
            // Restores the full list from the backup first, so each search filters all projects
            // rather than the previous result.
            ClearSearch();
            // Case-insensitive substring match on name, e.g. "wit" keeps "Witcher"; an empty
            // search keeps every item.
            LocalizationList = new(LocalizationList?.Where(l => l.name.ToLower().Contains(SearchGameFilter.ToLower())).ToList()!);
        }

        [RelayCommand]
        private void Refresh()
        {
            // The backup is emptied first, so ClearSearch leaves the displayed list empty and
            // LoadData does not append duplicates.
            LocalizationListBackup.Clear();
            ClearSearch();
            LoadData();
        }

        [RelayCommand]
        private void ClearSearch()
        {
            LocalizationList.Clear();
            foreach (var data in LocalizationListBackup)
            {
                LocalizationList.Add(data);
            }
        }

        private async void LoadData()
        {

            try
            {
                if (await Statics.IsOnlineAsync())
                {
                    InstallatorService.Tenants = await ApiService.Tenants();

                    // Projects are sorted by name in descending order, and only those with
                    // is_manager 1 or 3 are kept.
                    foreach (var game in (await ApiService.Projects())?.OrderByDescending(l => l.name)!)
                    {
                        if (game.is_manager == 1 || game.is_manager == 3)
                        {
                            LocalizationList.Add(game);
                        }
                    }
                }
                // Added even when offline, so the list never ends up empty after a successful
                // load.
                Project? localZIPFile = new()
                {
                    name = "Local ZIP File",
                    status = "NEVIM",
                    hero_image = "avares://IxlaTo/Assets/HeroImage.png",
                    thumbnail = "avares://IxlaTo/Assets/LocalizationCover.jpg",
                    id = 99999,
                    story = "Local file on your computer",
                    install_tutorial = "Local file on your computer"
                };

                LocalizationList.Add(localZIPFile);

                LocalizationListBackup.AddRange([.. LocalizationList]);

            }
            catch (System.Exception e)
            {
                // Only the message is logged, and a throw skips the local entry and the backup
                // copy.
                Logger.TryGet(LogEventLevel.Error, LogArea.Layout)?.Log(this, e.Message);
            }

        }

        [RelayCommand]
        private void SelectedItem(Project data)
        {
            var model = App.MainWindow.DataContext as MainWindowViewModel;
            // Does nothing if the main window's DataContext is not a MainWindowViewModel.
            model?.NavigateToGameDetails(data);
        }
    }
}
