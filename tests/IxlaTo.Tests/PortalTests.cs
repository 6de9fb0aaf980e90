/*
 * Tests the project list, search, detail and FAQ pages against the local portal server that
 * TestHost.Services starts, driving view models and headless windows and reading back the visual
 * tree. Every test goes through TestHost.Services, directly or via LoadedList and OpenDetails, so
 * the services and main window are set up once and shared. Tests that change shared URLs or the
 * tenants file undo the change in finally blocks, so later tests still reach the portal. Loading
 * runs asynchronously, so checks wait with TestHost.WaitFor before asserting.
 */
using AsyncImageLoader;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;
using IxlaTo.Models;
using IxlaTo.Services;
using IxlaTo.ViewModels;
using IxlaTo.Views;
using IxlaTo.Views.Controls;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IxlaTo.Tests;

public class PortalTests
{
    /// <summary>
    /// Expected names in display order: the portal's projects by name descending (W, D, B, A),
    /// followed by the local ZIP card.
    /// </summary>
    private static readonly string[] ManagerProjects = ["Witcher Tales", "Dragon Quest Saga", "Bravo Quest", "Alpha Centauri Story", "Local ZIP File"];

    /// <summary>
    /// A fresh view model starts loading on its own. The local card is awaited as the sign that the
    /// list is filled.
    /// </summary>
    private static async Task<LocalizationsViewModel> LoadedList()
    {
        TestHost.Services();
        var list = new LocalizationsViewModel();
        await TestHost.WaitFor(() => list.LocalizationList.Any(p => p.name == "Local ZIP File"), "the project list");
        return list;
    }

    [AvaloniaFact]
    public async Task ListMergesAllPagesKeepsManagerProjectsSortedByNameDescendingAndShowsCovers()
    {
        var list = await LoadedList();

        // Exact sequence equality checks both that all pages were merged and that they were
        // ordered.
        Assert.Equal(ManagerProjects, list.LocalizationList.Select(p => p.name));
        var window = new Window { Content = new LocalizationsView { DataContext = list } };
        window.Show();
        // Five cards means the four portal projects plus the local card have been rendered.
        await TestHost.WaitFor(() => window.GetVisualDescendants().OfType<PluginCard>().Count() == 5, "the cards");
        var card = window.GetVisualDescendants().OfType<PluginCard>().First();
        Assert.Contains(card.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "VEŘEJNÁ VERZE");
        // The cast requires the progress bar's Foreground to be a solid brush, or the test throws
        // instead of failing the assert.
        Assert.Equal(Colors.Green, ((ISolidColorBrush)card.GetVisualDescendants().OfType<ProgressBar>().First().Foreground).Color);
        var cover = card.GetVisualDescendants().OfType<Image>().First();
        // GetSource gives the URL bound to the image. The wait below then checks that the bitmap
        // was actually fetched from the portal.
        Assert.Equal($"{TestHost.PortalUrl}/images/witcher.png", ImageLoader.GetSource(cover));
        await TestHost.WaitFor(() => cover.Source != null, "the cover from the portal");
        window.Close();
    }

    [AvaloniaFact]
    public async Task OfflineTheListHoldsOnlyTheLocalCardAndThePortalCallsGiveNothing()
    {
        TestHost.Services();
        // Both addresses are shared static state, so they are saved here and put back in the
        // finally block for later tests.
        var online = Statics.plugin_download_url;
        var api = App.Settings.api_url;
        try
        {
            // Both addresses point at loopback port 9 so that every portal call fails.
            Statics.plugin_download_url = "http://127.0.0.1:9/";
            App.Settings.api_url = "http://127.0.0.1:9/api";
            var list = new LocalizationsViewModel();
            await TestHost.WaitFor(() => list.LocalizationList.Count > 0, "the local card");
            Assert.Equal(["Local ZIP File"], list.LocalizationList.Select(p => p.name));

            var offlineApi = new APIService(new HttpService());
            // Offline, GetFaqs yields null while Projects yields an empty collection, not null.
            Assert.Null(await offlineApi.GetFaqs());
            Assert.Empty(await offlineApi.Projects());
        }
        finally
        {
            Statics.plugin_download_url = online;
            App.Settings.api_url = api;
        }
        // Online, but the tenants request fails: the projects and the local card are still listed.
        var tenants = Path.Combine(AppContext.BaseDirectory, "data", "tenants.json");
        // The finally block moves the file back even if the assertion fails, since later tests
        // need the tenants data.
        File.Move(tenants, tenants + ".off");
        try
        {
            Assert.Equal(ManagerProjects, (await LoadedList()).LocalizationList.Select(p => p.name));
        }
        finally
        {
            File.Move(tenants + ".off", tenants);
        }
        // Loads once more with the file restored, waiting until the list is filled again.
        await LoadedList();
        // An answer that is not the JSON asked for gives null as well.
        Assert.Null(await new HttpService().Get<ManagerFaq>(TestHost.PortalUrl + "/"));
    }

    [AvaloniaFact]
    public async Task SearchFiltersByPartOfTheNameFromAnyPageAndClearingBringsAllBack()
    {
        TestHost.Services();
        var main = new MainWindowViewModel();
        // The main view model starts on the list page.
        var list = Assert.IsType<LocalizationsViewModel>(main.CurrentPage);
        await TestHost.WaitFor(() => list.LocalizationList.Count == 5, "the project list");

        // Switching to the FAQ page first checks that setting a filter from another page returns
        // to the same list instance.
        main.NavigateToOthersCommand.Execute("faq");
        // "QU" matches regardless of case: it is found in "Dragon Quest Saga" and "Bravo Quest"
        // and in no other name, and the descending order is kept.
        main.SearchGameFilter = "QU";
        Assert.Same(list, main.CurrentPage);
        Assert.Equal(["Dragon Quest Saga", "Bravo Quest"], list.LocalizationList.Select(p => p.name));

        main.ClearSearchCommand.Execute(null);
        Assert.Equal(ManagerProjects, list.LocalizationList.Select(p => p.name));
    }

    [AvaloniaFact]
    public async Task ClickingACardShowsItsDetailsVersionsTeamSizeAndInstallType()
    {
        // OpenDetails clears the log and waits for the details entry, so the service below holds
        // this project's data.
        await TestHost.OpenDetails("Witcher Tales");
        var service = TestHost.Get<IInstallatorService>();

        // The selected data has id 12, not the first id 13, so the selection is not simply the top
        // of the version list.
        Assert.Equal([13, 12, 11], service.LocalizationVersions.Select(v => v.id));
        Assert.Equal(12, service.SelectedProjectData.id);
        Assert.True(service.IsInstallable);
        Assert.True(service.IsDownloadable);
        Assert.Equal($"{TestHost.PortalUrl}/images/witcher.png", service.SelectedProject.hero_image);
        // Details render in the shared main window, which Texts reads.
        await TestHost.WaitFor(() => Texts().Contains("FanPřeklady"), "the team");
        Assert.Contains("768 KB", Texts());
        Assert.Contains("Replace", Texts());
        Assert.Contains("Witcher Tales", Texts());
    }

    [AvaloniaFact]
    public async Task OnlyPublicAndOpenBetaProjectsInstallAndPatchVersionsDoNotDownload()
    {
        var service = TestHost.Get<IInstallatorService>();
        await TestHost.OpenDetails("Bravo Quest");
        Assert.Equal(51, service.SelectedProjectData.id);
        Assert.False(service.IsInstallable);
        await TestHost.WaitFor(() => Texts().Contains("Lokalizace je stále ve vývoji nebo nemá žádné verze pro stáhnutí."), "the still in development text");

        await TestHost.OpenDetails("Dragon Quest Saga");
        Assert.Equal(21, service.SelectedProjectData.id);
        // The size of this project is shown in gigabytes rather than KB.
        await TestHost.WaitFor(() => Texts().Contains("2 GB"), "the size in gigabytes");
        Assert.True(service.IsInstallable);
        Assert.False(service.IsDownloadable);
    }

    [AvaloniaFact]
    public async Task HelpPageShowsTheFaqsOfSectionsOneTwoThreeAndFiveOnly()
    {
        TestHost.Services();
        // The shared main window is used because the FAQ entries are counted in its visual tree.
        var main = (MainWindowViewModel)App.MainWindow.DataContext;

        main.NavigateToOthersCommand.Execute("faq");
        var faq = Assert.IsType<FaqViewModel>(main.CurrentPage);
        // Five items are expected: two manager FAQs plus one each for localizations, alpha and
        // support. The entry that must stay hidden is checked below.
        await TestHost.WaitFor(() => App.MainWindow.GetVisualDescendants().OfType<FaqItemView>().Count() == 5, "the FAQ entries");

        Assert.Equal(2, faq.ManagerFAQs.Count);
        Assert.Equal(["Proč některé lokalizace nejdou stáhnout?"], faq.Localizations.Select(f => f.Subject));
        Assert.Equal(["Co je alfa verze?"], faq.Alpha.Select(f => f.Subject));
        Assert.Equal(["Jak mohu podpořit tým?"], faq.Support.Select(f => f.Subject));
        Assert.DoesNotContain("Interní poznámka týmu", Texts());
        // Going back leaves the shared window on the list page for later tests.
        main.NavigateToOthersCommand.Execute("back");
    }

    /// <summary>
    /// Non-null texts of every TextBlock in the shared main window.
    /// </summary>
    private static string[] Texts() =>
        App.MainWindow.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).Where(t => t != null).ToArray();
}
