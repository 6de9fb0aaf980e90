/*
 * Drives installs, uninstalls and downloads through the hero and details view models, against
 * fresh temporary copies of the sample game, and checks the resulting files, the log and the
 * visible controls. State is shared through the installer and log services that TestHost supplies.
 * LocalZip sets the package and game folder, Press then awaits a hero command and polls the log
 * for the expected final message. StartStandalone writes a hook file and opens a main window, and
 * its returned action undoes that. Zip builds small ad hoc packages from JSON instructions,
 * optionally with a damaged entry.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using IxlaTo.Enums;
using IxlaTo.Helpers;
using IxlaTo.Models;
using IxlaTo.Services;
using IxlaTo.ViewModels;
using IxlaTo.ViewModels.Controls;
using IxlaTo.Views;
using IxlaTo.Views.Controls;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace IxlaTo.Tests;

public class InstallTests
{
    /// <summary>
    /// The final log message of an install or uninstall that reports no errors; Press waits for it.
    /// </summary>
    private const string Done = "Instalace byla dokončena bez chyb.";

    private static IInstallatorService Service => TestHost.Get<IInstallatorService>();

    private static ILogService Log => TestHost.Get<ILogService>();

    /// <summary>
    /// The downloader fetches from this folder too: a file written here as big.zip is downloaded
    /// below as "packages/big.zip".
    /// </summary>
    public static string Package(string name) => Path.Combine(AppContext.BaseDirectory, "data", "files", "packages", name);

    /// <summary>
    /// A fresh copy of stubs/sample-game, the game folder the sample package installs into.
    /// </summary>
    public static string GameCopy()
    {
        // Each call gives a new temp folder, so a test never sees files that another test changed.
        var game = Directory.CreateTempSubdirectory("ixlato-game-").FullName;
        Statics.CopyDirectory(TestHost.Repo("stubs/sample-game"), game);
        return game;
    }

    /// <summary>
    /// Cancels at the first progress report, so a download stops after its first reported chunk.
    /// </summary>
    private sealed class CancelOnReport(CancellationTokenSource cancel) : IProgress<(string URL, double Percent)>
    {
        public void Report((string URL, double Percent) value) => cancel.Cancel();
    }

    private static string Read(string game, string file) => File.ReadAllText(Path.Combine(game, file));

    /// <summary>
    /// A package of these instructions; a corrupt one holds data/text.txt with damaged compressed data.
    /// </summary>
    private static string Zip(string instructions, bool corrupt = false)
    {
        // A random name keeps packages built by different tests apart.
        var package = Path.Combine(TestHost.Root, Path.GetRandomFileName() + ".zip");
        using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
        {
            using (var writer = new StreamWriter(zip.CreateEntry("INSTALL_INSTRUCTIONS.json").Open()))
                writer.Write(instructions);
            if (corrupt)
                using (var writer = new StreamWriter(zip.CreateEntry("data/text.txt").Open()))
                    writer.Write("Ahoj, dobrodruhu!");
        }
        if (corrupt)
        {
            var bytes = File.ReadAllBytes(package);
            // GetString turns each byte into one char (non-ASCII bytes become '?'), so a string
            // index equals a byte index. The first match of the name is in the entry's local
            // header, and the byte right after it is overwritten, which damages that entry while
            // INSTALL_INSTRUCTIONS.json still reads.
            bytes[System.Text.Encoding.ASCII.GetString(bytes).IndexOf("data/text.txt") + "data/text.txt".Length] = 0xFF;
            File.WriteAllBytes(package, bytes);
        }
        return package;
    }

    private static bool Logged(string text) => TestHost.Logged(text);

    private static Task OpenDetails(string name) => TestHost.OpenDetails(name);

    /// <summary>
    /// Opens the Local ZIP File page and chooses the package and the game folder, as its two browse
    /// buttons do.
    /// </summary>
    private static async Task LocalZip(string package, string game)
    {
        await OpenDetails("Local ZIP File");
        Service.PathToZip = package;
        Service.GameRoot = game;
    }

    /// <summary>
    /// Presses Instalovat (or another hero button) and waits for the last report.
    /// </summary>
    public static async Task Press(Func<UCHeroViewModel, Task> button, string end = "Instalace byla dokončena")
    {
        await button(TestHost.Get<UCHeroViewModel>());
        // The command's task can complete before the final report is logged, so the log is polled
        // for the end text.
        await TestHost.WaitFor(() => Logged(end), end);
    }

    /// <summary>
    /// Writes an Installer.hook beside the program and starts the main window as App does; the
    /// returned action removes the hook and the standalone state from the shared service.
    /// </summary>
    public static async Task<(MainWindowViewModel, MainWindow, Action)> StartStandalone(string releaseDate = "2026-05-01")
    {
        TestHost.Services();
        // At a real start no page is bound to the service yet. Here the version boxes of earlier tests'
        // pages would drop the hook's version, selected before the hero lists it: let them go first.
        Service.LocalizationVersions = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Service.LocalizationVersions = new();
        // The hook is written into the program's own root folder, where the view model below reads
        // it.
        var hook = Path.Combine(Statics.application_root, "Installer.hook");
        File.WriteAllText(hook, JsonSerializer.Serialize(new InstallerModel
        {
            title = "Witcher Tales CZ instalátor", name = "Witcher Tales", title_read_me = "<p>Čeština pro Witcher Tales</p>",
            image_hero = "avares://IxlaTo/Assets/HeroImage.png", image_cover = "avares://IxlaTo/Assets/LocalizationCover.jpg",
            data_file = Package("witcher_cz.zip"), version = "2.0", release_date = releaseDate,
            buttons = ["Web projektu|https://web.example/witcher"], links = ["https://forum.example/witcher"], tags = ["RPG", "CZ"],
            install_type = 2, size_mb = 1.5
        }));
        var main = new MainWindowViewModel();
        var window = new MainWindow { DataContext = main };
        window.Show();
        // The buttons view appears only once the standalone page has loaded the hook's data.
        await TestHost.WaitFor(() => window.GetVisualDescendants().OfType<UCButtonsView>().Any(), "the standalone page");
        // The returned action closes the window, deletes the hook and clears the standalone flag
        // and its lists, so later tests see an ordinary start.
        return (main, window, () =>
        {
            window.Close();
            File.Delete(hook);
            Service.IsStandaloneInstaller = false;
            Service.RefButtons.Clear();
            Service.RefLinks.Clear();
            Service.Tags.Clear();
        });
    }

    [AvaloniaFact]
    public async Task HookFileStartsTheStandalonePageWhoseInstallUsesTheBundledPackage()
    {
        var game = GameCopy();
        var (main, window, end) = await StartStandalone();
        try
        {
            Assert.IsType<StandaloneLocalizationDetailsViewModel>(main.CurrentPage);
            await TestHost.WaitFor(() => main.AppTitleOwn == "Witcher Tales CZ instalátor", "the hook's title");
            var texts = window.GetVisualDescendants().OfType<ContentControl>().Select(c => c.Content as string)
                .Concat(window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text)).ToArray();
            Assert.Contains("Web projektu", texts);
            Assert.Contains("https://forum.example/witcher", texts);
            Assert.Contains("RPG", texts);
            Assert.Contains("Witcher Tales", texts);
            // The size is formatted with the current culture, as the page formats it, so the
            // decimal separator matches either way.
            Assert.Contains($"{1.5:0.##} MB", texts);
            Assert.Contains("Replace", texts);

            Service.GameRoot = game;
            // The install button is found by its tooltip, and GameRoot is set directly in place of
            // the folder picker.
            var install = window.GetVisualDescendants().OfType<Button>().Single(b => ToolTip.GetTip(b) as string == "Běžná instalace bude zahájena....");
            Assert.True(install.IsEffectivelyVisible);
            install.Command.Execute(null);
            await TestHost.WaitFor(() => Logged(Done), "the install");
            Assert.Equal("Ahoj, dobrodruhu!\n", Read(game, "data/text.txt"));
            // A read-me window can open under either window after an install; both are closed so
            // later tests find only their own.
            window.OwnedWindows.Concat(App.MainWindow.OwnedWindows).OfType<ReadMeMoreView>().ToList().ForEach(w => w.Close());
        }
        finally
        {
            end();
        }
        // A hook without a release date still opens its page.
        (main, window, end) = await StartStandalone(releaseDate: null);
        end();
        // With no release date, updated_at keeps its default value and the page still opens.
        Assert.Equal(default, Service.SelectedProjectData.updated_at);
    }

    [AvaloniaFact]
    public async Task LocalZipInstallRunsTasksReplacesInsertsPatchesAndWritesAtTheFoundOffset()
    {
        var game = GameCopy();
        await LocalZip(Package("witcher_cz.zip"), game);

        await Press(hero => hero.InstallPluginCommand.ExecuteAsync(null), Done);

        // The original game.cfg is kept in cz_backup before game.cfg is edited (LANG=EN becomes
        // LANG=CZ below).
        Assert.Equal("resolution=1920x1080\nLANG=EN\nvolume=80\n", Read(game, "cz_backup/game.cfg"));
        Assert.Equal("Ahoj, dobrodruhu!\n", Read(game, "data/text.txt"));
        Assert.Equal("font=cz\n", Read(game, "data/cz_font.txt"));
        Assert.Equal("GAMEDATA v1\nmenu.start=Nová hra\nmenu.options=Nastavení\nmenu.quit=Konec\n", Read(game, "game.bin"));
        // The patch keeps the untouched game.bin beside it as game.bin.ORIG.
        Assert.Equal(Read(TestHost.Repo("stubs/sample-game"), "game.bin"), Read(game, "game.bin.ORIG"));
        Assert.Equal("resolution=1920x1080\nLANG=CZ\nvolume=80\n", Read(game, "game.cfg"));
        Assert.Contains(Log.LogItems, l => l.Message.Contains("Data byla nalezena na offsetu 21"));

        // The log panel, the progress bar, the log file and the read-me of the package.
        await TestHost.WaitFor(() => Service.InstallProgressPercent == 100, "the progress bar at 100");
        var logger = App.MainWindow.GetVisualDescendants().OfType<UCLoggerView>().Single();
        // The log panel lists every log item, one per ListBox entry.
        Assert.Equal(Log.LogItems.Count, logger.GetVisualDescendants().OfType<ListBox>().Single().ItemCount);
        Assert.Equal(100, logger.GetVisualDescendants().OfType<ProgressBar>().Single().Value);
        Assert.Contains(Done, File.ReadAllText(Path.Combine(Statics.application_root, "IxlaTo.log")));
        // Every timestamp has the form "# dd.MM.yyyy HH:mm:ss #".
        Assert.All(Log.LogItems, l => Assert.Matches(@"^# \d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d #$", l.TimeStamp));
        // An install also opens the package's read-me, titled with the project name.
        var readMe = Assert.Single(App.MainWindow.OwnedWindows.OfType<ReadMeMoreView>());
        Assert.Equal("Více o projektu Local ZIP File", readMe.Title);
        readMe.Close();
    }

    [AvaloniaFact]
    public async Task APatchOfAnAlteredFileIsReportedAndNothingHappensWithoutAGameFolder()
    {
        var game = GameCopy();
        File.WriteAllText(Path.Combine(game, "game.bin"), "GAMEDATA v1 modded\n");
        await LocalZip(Package("witcher_cz.zip"), game);

        // game.bin differs from the expected original, so its patch fails and the run ends with
        // one error.
        await Press(hero => hero.InstallPluginCommand.ExecuteAsync(null), "Instalace byla dokončena s 1 chybami");

        Assert.Contains(Log.LogItems, l => l.LogLevel == LogLevel.ERROR && l.Message.Contains("Soubor game.bin neodpovídá originálnímu souboru"));
        var icon = (Avalonia.Data.Converters.IValueConverter)App.Current.Resources["IntLoggerToImageConverter"];
        // The converter gives the error icon's name for a string target and a red brush when the
        // parameter is "color".
        Assert.Equal("fa-solid fa-circle-xmark", icon.Convert(LogLevel.ERROR, typeof(string), null, null));
        Assert.Equal(Avalonia.Media.Brushes.Red, icon.Convert(LogLevel.ERROR, typeof(object), "color", null));
        Assert.Equal("GAMEDATA v1 modded\n", Read(game, "game.bin"));
        // A failed patch leaves the file as it was and makes no .ORIG copy.
        Assert.False(File.Exists(Path.Combine(game, "game.bin.ORIG")));
        App.MainWindow.OwnedWindows.OfType<ReadMeMoreView>().ToList().ForEach(w => w.Close());

        var untouched = GameCopy();
        // With no game folder, both commands stop at once; they are awaited directly because no
        // "dokončena" message follows.
        Service.GameRoot = "";
        Log.LogItems.Clear();
        await TestHost.Get<UCHeroViewModel>().InstallPluginCommand.ExecuteAsync(null);
        await TestHost.Get<UCHeroViewModel>().UnInstallPluginCommand.ExecuteAsync(null);
        // The log was cleared just before, so exactly one error from each command is counted.
        Assert.Equal(2, Log.LogItems.Count(l => l.LogLevel == LogLevel.ERROR && l.Message == "Nejdříve vyber cestu ke hře."));
        Assert.Equal(Read(TestHost.Repo("stubs/sample-game"), "game.bin"), Read(untouched, "game.bin"));
    }

    [AvaloniaFact]
    public async Task UninstallRunsThePackageThroughTheUninstallerAndReportsEachStep()
    {
        var game = GameCopy();
        await LocalZip(Package("witcher_cz.zip"), game);
        await Press(hero => hero.InstallPluginCommand.ExecuteAsync(null), Done);
        App.MainWindow.OwnedWindows.OfType<ReadMeMoreView>().ToList().ForEach(w => w.Close());
        // Cleared, so the checks below see only the uninstall's messages.
        Log.LogItems.Clear();

        Service.PathToZip = Package("witcher_cz_uninstall.zip");
        await Press(hero => hero.UnInstallPluginCommand.ExecuteAsync(null), Done);

        Assert.Contains(Log.LogItems, l => l.Message == "(1:MOVE_FILE) Soubor ./game.bin.ORIG byl přesunut na ./game.bin.");
        Assert.Contains(Log.LogItems, l => l.Message == "Soubor data/text.txt byl úspěšně nahrazen.");
        var original = TestHost.Repo("stubs/sample-game");
        // Each entry is "relative path=content" and the list is sorted, so the equality below also
        // fails on extra, missing or changed files.
        string[] Files(string folder) => Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f) + "=" + File.ReadAllText(f)).Order().ToArray();
        Assert.Equal(Files(original), Files(game));
    }

    [AvaloniaFact]
    public async Task OnlineProjectDownloadsWithCredentialsAndInstallsAfterDownloading()
    {
        var game = GameCopy();
        await OpenDetails("Witcher Tales");
        var saved = Path.Combine(Statics.download_folder, "WitcherTales_1.1.zip");
        File.Delete(saved);

        var password = Statics.plugin_download_password;
        // plugin_download_password is static, so the wrong value is put back in finally, before
        // any other code uses it.
        Statics.plugin_download_password = "wrong";
        try
        {
            // The failed download returns false, logs "Unauthorized" and writes no file.
            Assert.False(await Service.DownloadAndSaveFile(true));
        }
        finally
        {
            Statics.plugin_download_password = password;
        }
        Assert.Contains(Log.LogItems, l => l.LogLevel == LogLevel.ERROR && l.Message.Contains("Unauthorized"));
        Assert.False(File.Exists(saved));

        // The hero command takes the flag as the string "True".
        await Press(hero => hero.DownloadAndSaveFileCommand.ExecuteAsync("True"), "Lokalizace byla stažena");
        Assert.Equal(File.ReadAllBytes(Package("witcher_cz.zip")), File.ReadAllBytes(saved));
        await TestHost.WaitFor(() => Service.InstallProgress == "Stahování.. (100%)", "the download's progress");
        // A download broken off partway leaves the earlier copy as it was.
        var big = Package("big.zip");
        // 1 MiB of zeros, large enough for the download to report progress before it ends, which
        // lets CancelOnReport cancel it.
        File.WriteAllBytes(big, new byte[1 << 20]);
        try
        {
            using var cancel = new CancellationTokenSource();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new PluginDownloader().DownloadFilesWithProgressAsync("packages/big.zip", "WitcherTales_1.1.zip", new CancelOnReport(cancel), cancel.Token));
        }
        finally
        {
            File.Delete(big);
        }
        Assert.Equal(File.ReadAllBytes(Package("witcher_cz.zip")), File.ReadAllBytes(saved));
        // No partial file with the same name prefix is left in the download folder.
        Assert.Equal([saved], Directory.GetFiles(Statics.download_folder, "WitcherTales_1.1.zip*"));

        // Deleting the download makes the install below fetch it again before installing.
        File.Delete(saved);
        Service.GameRoot = game;
        await Press(hero => hero.InstallPluginCommand.ExecuteAsync(null), Done);
        Assert.True(File.Exists(saved));
        Assert.Equal("Ahoj, dobrodruhu!\n", Read(game, "data/text.txt"));
        App.MainWindow.OwnedWindows.OfType<ReadMeMoreView>().ToList().ForEach(w => w.Close());
        // A project opened after an install shows no progress of it.
        await OpenDetails("Dragon Quest Saga");
        // The progress text starts from idle at 0% for the newly opened project.
        Assert.Equal("Idle(Nečinný).. (0%)", Service.InstallProgress);
    }

    [AvaloniaFact]
    public async Task ReadMeButtonOpensTheTutorialAndTheSideBarToggles()
    {
        await OpenDetails("Witcher Tales");
        await TestHost.WaitFor(() => App.MainWindow.GetVisualDescendants().OfType<SplitView>().Count() == 1, "the details page");

        // The command's task ends only when the read-me window closes, so it is started unawaited,
        // the window is closed, and the task is awaited afterwards.
        var showing = TestHost.Get<UCProjectDetailsViewModel>().ShowReadMeCommand.ExecuteAsync(null);
        var readMe = Assert.Single(App.MainWindow.OwnedWindows.OfType<ReadMeMoreView>());
        Assert.Equal("Čti více o Witcher Tales", readMe.FindControl<TextBlock>("txtGameName").Text);
        Assert.Contains("klikni na <b>Instalovat</b>", readMe.FindControl<TheArtOfDev.HtmlRenderer.Avalonia.HtmlPanel>("txtHtmlContent").Text);
        readMe.Close();
        await showing;

        var pane = App.MainWindow.GetVisualDescendants().OfType<SplitView>().Single();
        var toggle = App.MainWindow.GetVisualDescendants().OfType<Button>().Single(b => ToolTip.GetTip(b) as string == "Zavře Project info blok.");
        toggle.Command.Execute(null);
        Assert.False(pane.IsPaneOpen);
        toggle.Command.Execute(null);
        Assert.True(pane.IsPaneOpen);
    }

    /// <summary>
    /// In data.bin (16 zero bytes), 258 = 0x0102 is written at offset 0 as 02 01 00 00. The hex
    /// text "CAFE" becomes bytes CA FE at offset 4. "Ok" is written at offset 6 as UTF-16 LE, O 00
    /// k 00. size_file stores the file length, 16, in |size|. Writing the uint16 65535 at offset 16
    /// then extends the file to 18 bytes ending in FF FF.
    /// </summary>
    [AvaloniaFact]
    public async Task WriteBinaryTasksWriteLittleEndianValuesAtFixedOffsetsAndSizeVariables()
    {
        var game = Directory.CreateTempSubdirectory("ixlato-game-").FullName;
        File.WriteAllBytes(Path.Combine(game, "data.bin"), new byte[16]);
        var package = Zip("""
                { "pre_tasks": [], "modd_files": [], "post_tasks": [
                  { "priority": 1, "command": "write_binary_int32", "source": "./data.bin", "target": "0", "extra": "258" },
                  { "priority": 2, "command": "write_binary_bytes", "source": "./data.bin", "target": "4", "extra": "CAFE" },
                  { "priority": 3, "command": "write_binary_wstring", "source": "./data.bin", "target": "6", "extra": "Ok" },
                  { "priority": 4, "command": "size_file", "source": "./data.bin", "target": "|size|", "extra": "" },
                  { "priority": 5, "command": "write_binary_uint16", "source": "./data.bin", "target": "|size|", "extra": "65535" } ] }
                """);
        await LocalZip(package, game);

        await Press(hero => hero.InstallPluginCommand.ExecuteAsync(null), Done);

        Assert.Equal(new byte[] { 2, 1, 0, 0, 0xCA, 0xFE, (byte)'O', 0, (byte)'k', 0, 0, 0, 0, 0, 0, 0, 0xFF, 0xFF }, File.ReadAllBytes(Path.Combine(game, "data.bin")));
    }

    [AvaloniaFact]
    public async Task TasksResolveFolderVariablesRunFilesAndOverwriteCopiesAndUninstallSkipsOptionalFilesAndRestoresAFailedPatch()
    {
        var game = GameCopy();
        var run = Path.Combine(game, "run.sh");
        // The script appends its arguments to ran.txt beside it, so each run_file leaves one line;
        // it is made executable so it can be started.
        File.WriteAllText(run, "#!/bin/sh\necho \"$@\" >> \"$(dirname \"$0\")/ran.txt\"\n");
        File.SetUnixFileMode(run, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Directory.CreateDirectory(Path.Combine(game, "data_copy"));
        // The stale copy shows that copy_folder overwrites files already at the target.
        File.WriteAllText(Path.Combine(game, "data_copy", "text.txt"), "old copy");
        // The documents folder of a home of the test's own.
        var home = Environment.GetEnvironmentVariable("HOME");
        // A fresh HOME makes {MY_DOCUMENTS} resolve to a folder made for this test; the real HOME
        // is put back in finally.
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("ixlato-home-").FullName);
        var documents = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents")).FullName;
        try
        {
            await LocalZip(Zip("""
                { "pre_tasks": [
                  { "priority": 1, "command": "new_folder", "source": "{GAME_DIR}/made", "target": "", "extra": "" },
                  { "priority": 2, "command": "new_folder", "source": "{MY_DOCUMENTS}/saves", "target": "", "extra": "" },
                  { "priority": 3, "command": "copy_folder", "source": "./data", "target": "./data_copy", "extra": "" },
                  { "priority": 4, "command": "run_file", "source": "./run.sh", "target": "installed", "extra": "" } ] }
                """), game);
            await Press(hero => hero.InstallPluginCommand.ExecuteAsync(null), Done);
            Assert.True(Directory.Exists(Path.Combine(game, "made")));
            Assert.True(Directory.Exists(Path.Combine(documents, "saves")));
            Assert.Equal(Read(TestHost.Repo("stubs/sample-game"), "data/text.txt"), Read(game, "data_copy/text.txt"));
            // The started script runs in the background, so its output file is polled for.
            await TestHost.WaitFor(() => File.Exists(Path.Combine(game, "ran.txt")), "the installer's run_file");

            // The uninstaller: its run_file, an optional file that is missing, and a patch without its delta.
            Service.PathToZip = Zip("""
                { "pre_tasks": [ { "priority": 1, "command": "run_file", "source": "./run.sh", "target": "uninstalled", "extra": "" } ],
                  "modd_files": [
                  { "name": "missing.bin", "priority": 1, "installType": "merge", "optional": true, "originalMD5": "", "modedMD5": "" },
                  { "name": "game.bin", "priority": 2, "installType": "merge", "optional": false, "originalMD5": "caaffeae03654f7e6a7714a6105a21b0", "modedMD5": "" } ] }
                """);
            // The missing optional file is skipped without an error. game.bin, which has no delta
            // in this package, is the one error, yet it ends up restored and its .ORIG removed.
            await Press(hero => hero.UnInstallPluginCommand.ExecuteAsync(null), "Instalace byla dokončena s 1 chybami");
            Assert.Equal(Read(TestHost.Repo("stubs/sample-game"), "game.bin"), Read(game, "game.bin"));
            Assert.False(File.Exists(Path.Combine(game, "game.bin.ORIG")));
            // The lines come in run order, install first, then uninstall.
            await TestHost.WaitFor(() => Read(game, "ran.txt") == "installed\nuninstalled\n", "the uninstaller's run_file");
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    [AvaloniaFact]
    public async Task ACorruptPackageEndsTheInstallAndTheUninstallWithAnError()
    {
        var game = GameCopy();
        // The single replace entry is the damaged one, so extracting it fails during both install
        // and uninstall.
        await LocalZip(Zip("""{ "modd_files": [ { "name": "data/text.txt", "priority": 1, "installType": "replace" } ] }""", corrupt: true), game);

        await Press(hero => hero.InstallPluginCommand.ExecuteAsync(null), "Instalace skončila chybou");
        await Press(hero => hero.UnInstallPluginCommand.ExecuteAsync(null), "Odinstalace skončila chybou");
        // The failure leaves the game's file as it was.
        Assert.Equal(Read(TestHost.Repo("stubs/sample-game"), "data/text.txt"), Read(game, "data/text.txt"));
    }

    /// <summary>
    /// The first three instances are built before others with different parameters, and must still
    /// give their own checksums of "123456789" afterwards.
    /// </summary>
    [Fact]
    public void ChecksumsKeepTheirOwnPolynomialWhenAnotherIsBuilt()
    {
        var crc16 = new Hash_Crc16();
        var ccitt = new Hash_Crc16_CCIT();
        var crc32 = new Hash_Crc32();
        _ = new Hash_Crc16(0x8408, 0);
        _ = new Hash_Crc16_CCIT(0x8005, 0);
        _ = new Hash_Crc32(0x82F63B78, 0xFFFFFFFF);
        Assert.Equal(["BB3D", "29B1", "CBF43926"], [crc16.ComputeChecksum("123456789"), ccitt.ComputeChecksum("123456789"), crc32.ComputeChecksum("123456789")]);
    }
}
