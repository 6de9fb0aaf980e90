/*
 * Drives the main window by keeping one fixed array of page view models and swapping CurrentPage
 * among them. A PropertyChanged handler reruns the game search whenever SearchGameFilter changes.
 * The constructor shows the list page first. If an installer hook file exists in the application
 * root, it reads that file and switches to the standalone page. It then renames a leftover updater
 * temp file and starts the update check without awaiting it. That check stores the online status
 * on the installer service, compares the server's version with the manager executable's file
 * version, and may start the updater and shut the app down.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Enums;
using IxlaTo.Models;
using IxlaTo.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
namespace IxlaTo.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    public IAPIService ApiService { get; set; } = Ioc.Default.GetRequiredService<IAPIService>();
    public ILogService LogService = Ioc.Default.GetRequiredService<ILogService>();
    public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();


    /// <summary>
    /// The navigation methods reach these pages by index: 0 list, 1 details, 2 FAQ, 3 donation, 4
    /// standalone. Reordering the array breaks them. Every page except FAQ is created once and
    /// reused.
    /// </summary>
    private ViewModelBase[] Pages =
    {
        new LocalizationsViewModel(),
        new LocalizationDetailsViewModel(),
        new FaqViewModel(),
        new DonationPageViewModel(),
        new StandaloneLocalizationDetailsViewModel(),
    };

    [ObservableProperty]
    private string searchGameFilter = "";

    [ObservableProperty]
    private string _AppTitleOwn = $"IxlaTo";


    [ObservableProperty]
    public ViewModelBase _CurrentPage;

    private async Task UpdaterHandler()
    {
        // The online flag is stored before the offline return, so the installer service knows the
        // state even when no update check happens. Going offline also skips the temp rename at the
        // end of this method.
        var isOnline = await Statics.IsOnlineAsync();
        if (InstallatorService != null)
            InstallatorService.IsAppOnline = isOnline;
        if (!isOnline)
            return;
        string generalUpdaterPath = Path.Combine(AppContext.BaseDirectory, "GeneralUpdater.exe");
        string mManagerPath = Path.Combine(AppContext.BaseDirectory, "IxlaTo.exe");

        LogService.LogManager(new()
        {
            Message = $"START UPDATE METHOD ({generalUpdaterPath}, {mManagerPath})",
            LogLevel = LogLevel.INFO,
            LogLevelMsg = LogLevel.INFO.ToString()
        });
        // Запрос версии с сервера

        string versionUrl = App.Settings.version_url ?? "https://updates.example/manager/version.json";


        // Both versions start at 0.0.0, so an empty server body leaves NewVersion at 0.0.0.
        SemanticVersion NewVersion = new SemanticVersion(0, 0, 0);
        SemanticVersion CurrentVersion = new SemanticVersion(0, 0, 0);
        try
        {
            var httpClient = new HttpClient();
            var versionResponse = await httpClient.GetAsync(versionUrl);
            versionResponse.EnsureSuccessStatusCode();

            string serverJson = await versionResponse.Content.ReadAsStringAsync();

            if (!string.IsNullOrEmpty(serverJson))
            {

                NewVersion = System.Text.Json.JsonSerializer.Deserialize<SemanticVersion>(serverJson) ?? new SemanticVersion(0, 0, 0);
            }

            FileVersionInfo info = FileVersionInfo.GetVersionInfo(mManagerPath);
            // Parse is called on the placeholder instance and its result replaces it. The window
            // title then shows the parsed version, for example "IxlaTo ..::1.2.3::..".
            CurrentVersion = CurrentVersion.Parse(info.FileVersion?.ToString());
            AppTitleOwn = "IxlaTo ..::" + CurrentVersion.ToString() + "::..";
            LogService.LogManager(new()
            {
                Message = $"Check for update and result is: Curent version ({CurrentVersion.ToString()}) == New version ({NewVersion.ToString()})",
                LogLevel = LogLevel.INFO
            });
            // The updater is offered only when the server version is strictly greater, so equal
            // versions do nothing.
            if (NewVersion > CurrentVersion)
            {
                // The message box must be created and shown on the UI thread because this method
                // may resume elsewhere after its awaits.
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    // If the updater executable is absent, no prompt is shown and the app keeps
                    // running.
                    if (File.Exists(generalUpdaterPath))
                    {
                        var box = MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard(
                       "Nová verze k dispozici.",
                       $"Je dostupná nová verze {NewVersion.major}.{NewVersion.minor}.{NewVersion.patch} ke stáhnuti! Chcete aktualizovat aplikaci?",
                       MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                       MsBox.Avalonia.Enums.Icon.Setting,
                       windowStartupLocation: Avalonia.Controls.WindowStartupLocation.CenterOwner
                       );

                        // Ждём ответ пользователя прежде чем продолжить
                        var result = await box.ShowWindowDialogAsync(App.MainWindow);

                        if (result == MsBox.Avalonia.Enums.ButtonResult.Yes)
                        {
                            // Disposing the Process object only releases its handle; the launched
                            // updater keeps running.
                            using (var updaterProcess = new Process
                            {
                                StartInfo = {
                            FileName = generalUpdaterPath,
                            CreateNoWindow = true,
                            UseShellExecute = false
                        }
                            })
                            {
                                updaterProcess.Start();
                            }
                            LogService.LogManager(new()
                            {
                                Message = $"UDPATER Starting  ({generalUpdaterPath})",
                                LogLevel = LogLevel.INFO
                            });
                            // After a one-second pause, the desktop lifetime is shut down, so the
                            // manager exits while the updater runs.
                            await Task.Delay(1000);
                            if (App.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                                desktop.Shutdown();
                        }
                    }
                });
            }

        }
        catch (Exception ex)
        {
            // Any failure in the request, parsing or prompt is only logged, and the temp cleanup
            // below still runs.
            LogService.LogManager(new()
            {
                Message = ex.Message ?? "",
                LogLevel = LogLevel.ERROR,
                LogLevelMsg = LogLevel.ERROR.ToString()
            });
        }
        //подчитщаем тмп
        try
        {
            // This uses the AppDomain base directory, while the constructor's identical rename
            // uses Statics.application_root. The overwrite flag replaces an existing updater.
            string generalUpdaterPathTMP = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GeneralUpdater.exe.tmp");
            if (File.Exists(generalUpdaterPathTMP))
                File.Move(generalUpdaterPathTMP, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GeneralUpdater.exe"), true);
        }
        catch (Exception ex) { Console.WriteLine(ex); }
    }

    public MainWindowViewModel()
    {
        // A page is set before the hook check, so CurrentPage is never null even if the hook is
        // missing or fails.
        CurrentPage = Pages[0];

        // Any assignment that changes SearchGameFilter, including ClearSearch, moves the window to
        // the list page.
        this.PropertyChanged += (sender, args) =>
        {
            switch (args.PropertyName)
            {
                case nameof(SearchGameFilter):
                    {
                        NavigateToGameSearch();
                        break;
                    }
            }
        };
        string installhookpath = Path.Combine(Statics.application_root, "Installer.hook");
        if (File.Exists(installhookpath))
        {
            string json = File.ReadAllText(installhookpath);
            try
            {
                var hookdata = JsonSerializer.Deserialize<InstallerModel>(json);
                // The flag is set before the null check, so a hook holding JSON null still marks
                // standalone mode but leaves the list page showing.
                InstallatorService.IsStandaloneInstaller = true;
                if (hookdata != null)
                    NavigateToStandAlone(hookdata);
            }
            catch (JsonException ex)
            {
                // Only JSON errors are handled here; the error box then shuts the app down.
                ExceptionApp(ex);
            }
        }
        //подчитщаем тмп
        try
        {
            string generalUpdaterPathTMP = Path.Combine(Statics.application_root, "GeneralUpdater.exe.tmp");
            if (File.Exists(generalUpdaterPathTMP))
                File.Move(generalUpdaterPathTMP, Path.Combine(Statics.application_root, "GeneralUpdater.exe"), true);
        }
        catch (Exception ex) { Console.WriteLine(ex); }
        // The constructor starts the check and returns at once, without waiting for it to finish.
        UpdaterHandler().ConfigureAwait(ConfigureAwaitOptions.ContinueOnCapturedContext);
    }

    /// <summary>
    /// It waits for the box to close and then shuts down. Under a non-desktop lifetime, the box is
    /// never shown.
    /// </summary>
    private async void ExceptionApp(JsonException ex)
    {
        var box = MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard("JSON Deserializace Error",
            $@"Aplikace běží ve standalone režimu, ale bohužele se nepodažilo deserializovat JSON.

 Chyba ve zdrojovém souboru:

 {ex.Message}",
                   MsBox.Avalonia.Enums.ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error,
                   windowStartupLocation: Avalonia.Controls.WindowStartupLocation.CenterOwner);
        if (App.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
        {
            var result = await box.ShowWindowAsync();

            desktop.Shutdown();

        }
    }

    [RelayCommand]
    private void ClearSearch()
    {
        // ObservableProperty raises a change only when the value differs, so clearing an already
        // empty filter triggers no search.
        SearchGameFilter = string.Empty;
    }

    /// <summary>
    /// The title is set on the UI thread. Because the method is async void, the caller continues
    /// without waiting.
    /// </summary>
    private async void LoadTitle(string title)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            AppTitleOwn = title;
            return title;
        });
    }

    [RelayCommand]
    public void NavigateToGameSearch()
    {
        // On the list page the filter is applied in place. From any other page, the stored list
        // page is filtered first and then shown. For example, typing "abc" while viewing FAQ
        // filters Pages[0] and switches to it.
        if (CurrentPage.GetType() == typeof(LocalizationsViewModel))
        {
            (CurrentPage as LocalizationsViewModel)?.SearchGame(SearchGameFilter);
        }
        else if (Pages[0] is LocalizationsViewModel localizationsView)
        {
            localizationsView?.SearchGame(SearchGameFilter);
            CurrentPage = localizationsView;
        }

    }
    public void NavigateToStandAlone(InstallerModel hookIn)
    {
        LoadTitle(hookIn.title);
        // It falls back to the list page if slot 4 does not hold the standalone view model.
        if (Pages[4] is StandaloneLocalizationDetailsViewModel standaloneLocalizationDetailsView)
        {
            standaloneLocalizationDetailsView.LoadModel(hookIn);
            CurrentPage = standaloneLocalizationDetailsView;
        }
        else
            CurrentPage = Pages[0];
    }
    public void NavigateToGameDetails(Project selectedItemData)
    {
        // Progress text and percent are reset before the details load, so a new project does not
        // show the previous install's progress.
        InstallatorService.InstallProgressPercent = 0;
        InstallatorService.InstallProgress = $"Idle(Nečinný).. ({InstallatorService.InstallProgressPercent}%)";
        // The shared details view model is reloaded with the selected project rather than
        // recreated.
        if (Pages[1] is LocalizationDetailsViewModel localizationDetailsView)
        {
            localizationDetailsView.LoadModel(selectedItemData);
            CurrentPage = localizationDetailsView;
        }
    }

    [RelayCommand]
    public async void NavigateToOthers(string type)
    {
        // "faq" builds a fresh FaqViewModel each time and stores it in slot 2. "back" and
        // "donation" reuse their stored pages. Any other string leaves the current page unchanged.
        switch (type)
        {
            case "back":
                CurrentPage = Pages[0];
                break;
            case "faq":
                CurrentPage = new FaqViewModel();
                Pages[2] = CurrentPage;
                break;
            case "donation":
                CurrentPage = Pages[3];
                break;
        }
    }
}
