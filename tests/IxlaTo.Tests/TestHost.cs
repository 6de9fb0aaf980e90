using Avalonia;
using Avalonia.Headless;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo;
using IxlaTo.Services;
using IxlaTo.ViewModels;
using IxlaTo.Views;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(IxlaTo.Tests.TestHost))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxlaTo.Tests;

/// <summary>
/// The program as App joins it, under Avalonia's headless platform: settings.json read from the
/// working folder, pointing at the portal stand-in on a free port, then the services of
/// AddCommonServices in Ioc.Default and the main window. The services are shared, so tests run one
/// at a time.
/// </summary>
public static class TestHost
{
    public static readonly string Root = Directory.CreateTempSubdirectory("ixlato-tests-").FullName;

    public static string PortalUrl { get; private set; }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    private static bool _started;

    /// <summary>
    /// Starts the portal stand-in, reads the settings and configures the services once.
    /// </summary>
    public static IServiceProvider Services()
    {
        if (!_started)
        {
            _started = true;
            var portal = PortalServer.Portal.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
            Task.Run(() => portal.StartAsync()).GetAwaiter().GetResult();
            PortalUrl = portal.Urls.First();
            Statics.application_root = Path.Combine(Root, "app");
            Statics.download_folder = Path.Combine(Statics.application_root, "Downloads");
            Statics.PrepareFolders();
            Directory.SetCurrentDirectory(Root);
            File.WriteAllText("settings.json", $$"""
                { "api_url": "{{PortalUrl}}/api", "translations_url": "{{PortalUrl}}/", "version_url": "{{PortalUrl}}/manager/version.json", "qr_generator_url": "{{PortalUrl}}", "ws_username": "tester", "ws_password": "secret", "ws_isPrivate": true }
                """);
            App.Settings.ReadSetting();
            var services = new ServiceCollection();
            services.AddCommonServices();
            var provider = services.BuildServiceProvider();
            Ioc.Default.ConfigureServices(provider);
            App.MainWindow = new MainWindow { DataContext = provider.GetRequiredService<MainWindowViewModel>() };
            App.MainWindow.Show();
        }
        return Ioc.Default;
    }

    public static bool Logged(string text) => Get<ILogService>().LogItems.Any(l => l.Message?.Contains(text) == true);

    /// <summary>
    /// Clicks a card of the list page and waits until its details are loaded.
    /// </summary>
    public static async Task OpenDetails(string name)
    {
        Services();
        var list = new LocalizationsViewModel();
        await WaitFor(() => list.LocalizationList.Any(p => p.name == "Local ZIP File"), "the project list");
        Get<ILogService>().LogItems.Clear();
        list.SelectedItemCommand.Execute(list.LocalizationList.First(p => p.name == name));
        await WaitFor(() => Logged("Details pro lokalizaci ke hře " + name), "the details of " + name);
    }

    /// <summary>
    /// A path in the repository, such as "stubs/sample-game".
    /// </summary>
    public static string Repo(string path)
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "IxlaTo.slnx")))
            folder = folder.Parent;
        return Path.Combine(folder.FullName, path);
    }

    public static T Get<T>() => Services().GetRequiredService<T>();

    /// <summary>
    /// Lets the UI thread run until the condition holds; fails after ten seconds.
    /// </summary>
    public static async Task WaitFor(Func<bool> condition, string what)
    {
        for (var waited = 0; !condition(); waited += 20)
        {
            if (waited > 10000)
                Assert.Fail($"Timed out waiting for {what}; the log: {string.Join(" | ", Get<ILogService>().LogItems.Select(l => l.Message + l.Exception))}");
            await Task.Delay(20);
        }
    }
}
