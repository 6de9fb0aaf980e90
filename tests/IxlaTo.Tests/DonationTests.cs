using AsyncImageLoader;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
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

public class DonationTests
{
    /// <summary>
    /// Puts the browser, xdg-open and updater stand-ins of stubs/ where the program looks for them, as
    /// the README's start command does, and gives the file they record into.
    /// </summary>
    private static string StandIns()
    {
        TestHost.Services();
        var record = Path.Combine(TestHost.Root, "stand-ins.log");
        Environment.SetEnvironmentVariable("IXLATO_STUB_LOG", record);
        var bin = TestHost.Repo("stubs/bin");
        // The check keeps PATH from growing when several tests in one process call this.
        if (!Environment.GetEnvironmentVariable("PATH").StartsWith(bin))
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        // Emptied here, so a later wait on the file's line count sees only launches from the
        // calling test.
        File.WriteAllText(record, "");
        return record;
    }

    /// <summary>
    /// Showing the content in a window builds its templates, so the visual tree can be searched;
    /// the result is the first T whose Name matches, or any T when name is null, and null when
    /// nothing matches.
    /// </summary>
    private static T Shown<T>(Control content, string name = null) where T : Control
    {
        var window = new Window { Content = content, Width = 1400, Height = 1000 };
        window.Show();
        return window.GetVisualDescendants().OfType<T>().FirstOrDefault(c => name == null || c.Name == name);
    }

    private static Button ButtonWith(Visual root, string text) =>
        root.GetVisualDescendants().OfType<Button>().First(b => b.Content as string == text
            || b.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == text) || ToolTip.GetTip(b) as string == text);

    /// <summary>
    /// Both the banner's progress value and its visibility come from the shared installer service,
    /// so hiding the banner must also hide a banner that is built afterwards.
    /// </summary>
    [AvaloniaFact]
    public async Task BannerShowsItsProgressClosesAndOpensTheDonationPage()
    {
        TestHost.Services();
        var service = TestHost.Get<IInstallatorService>();
        var banner = new DonationBlockView();
        var progress = Shown<ProgressBar>(banner);
        Assert.Equal(59, progress.Value);

        ButtonWith(banner, "Podpořit Skupinu").Command.Execute(null);
        Assert.IsType<DonationPageViewModel>(((MainWindowViewModel)App.MainWindow.DataContext).CurrentPage);

        // This button is found by its tooltip.
        ButtonWith(banner, "Zavře donation blok.").Command.Execute(null);
        Assert.False(service.IsDonationBarVisible);
        Assert.False(progress.IsEffectivelyVisible);
        Assert.False(Shown<ProgressBar>(new DonationBlockView()).IsEffectivelyVisible);
        // Restores the bar and leaves the donation page, so later tests start from the usual main
        // window.
        service.IsDonationBarVisible = true;
        ((MainWindowViewModel)App.MainWindow.DataContext).NavigateToOthersCommand.Execute("back");
    }

    [AvaloniaFact]
    public async Task BankPaymentsShowAQrOfTheAmountFromTheGeneratorAndCopyTheAccounts()
    {
        var log = TestHost.Get<ILogService>();
        var page = new DonationPageView { DataContext = new DonationPageViewModel() };
        Shown<Grid>(page);
        // The amount typed here is the one that appears as amount=250 in the CZ generator URL
        // below.
        page.GetVisualDescendants().OfType<TextBox>().First().Text = "250";

        ButtonWith(page, "Podpořit z CZ").Command.Execute("cz");
        var czQr = page.FindControl<Image>("imageQRCode");
        Assert.True(czQr.IsEffectivelyVisible);
        Assert.Equal($"{TestHost.PortalUrl}/paylibo/generator/czech/image?accountNumber=1234567890&bankCode=2010&amount=250&currency=CZK&vs=3333&message=Podpora tymu", ImageLoader.GetSource(czQr));
        await TestHost.WaitFor(() => czQr.Source != null, "the CZ QR image");
        Assert.Contains(log.LogItems, l => l.ProjectName == "GenerateQRCode" && l.Message == "QR URL: " + ImageLoader.GetSource(czQr));

        ButtonWith(page, "Podpořit z SK").Command.Execute("sk");
        Assert.False(czQr.IsEffectivelyVisible);
        // The CZ image is hidden by now, so the last visible Image is the SK one.
        var skQr = page.GetVisualDescendants().OfType<Image>().Last(i => i.IsEffectivelyVisible);
        Assert.Contains("/paylibo/generator/image?iban=CZ0020100000001234567890&bic=FIOBCZPPXXX&amount=10&currency=EUR", ImageLoader.GetSource(skQr));
        await TestHost.WaitFor(() => skQr.Source != null, "the SK QR image");

        var clipboard = TopLevel.GetTopLevel(App.MainWindow).Clipboard;
        foreach (var (box, text) in new[] { ("txtBU", "1234567890/2010"), ("txtIBAN", "CZ6520100000001234567890"), ("txtBIC", "FIOBCZPPXXX") })
        {
            // Each copy button is the only Button among the siblings of its text block.
            var copy = page.FindControl<TextBlock>(box).GetVisualParent().GetVisualChildren().OfType<Button>().Single();
            // Awaited, so the clipboard holds the text before it is read.
            await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)copy.Command).ExecuteAsync(copy.CommandParameter);
            Assert.Equal(text, await clipboard.TryGetTextAsync());
        }
    }

    [AvaloniaFact]
    public async Task PayPalLinkButtonsAndLinksGoToTheBrowser()
    {
        // Called first, so that every browser launch below is written to the empty record.
        var record = StandIns();
        var page = new DonationPageView { DataContext = new DonationPageViewModel { DonationAmount = 300 } };
        Shown<Grid>(page);
        ButtonWith(page, "Podpora přes PayPal").Command.Execute(null);

        var (_, window, end) = await InstallTests.StartStandalone();
        try
        {
            var button = ButtonWith(window.GetVisualDescendants().OfType<UCButtonsView>().Single(), "Web projektu");
            button.Command.Execute(button.CommandParameter);
            var link = ButtonWith(window.GetVisualDescendants().OfType<UCLinksView>().Single(), "https://forum.example/witcher");
            link.Command.Execute(link.CommandParameter);
        }
        finally
        {
            // Runs even when a lookup fails, so the hook file and the standalone state do not leak
            // into other tests.
            end();
        }
        // The launches finish in the background, so the test polls until all three lines are
        // written.
        await TestHost.WaitFor(() => File.ReadAllLines(record).Length == 3, "three addresses in the browser");
        string[] addresses = [
            "x-www-browser https://forum.example/witcher",
            "x-www-browser https://web.example/witcher",
            "x-www-browser https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=paypal@donations.example&lc=CZ&item_name=Podpora%20tymu&currency_code=CZK&amount=300&bn=PP%2dDonationsBF"];
        // Launch order is not fixed, so the lines are sorted before they are compared ("forum" <
        // "web" < "www").
        Assert.Equal(addresses, File.ReadAllLines(record).Order());
    }

    /// <summary>
    /// With an unchanged manifest no question is expected. With version 1.1.0 each new view model
    /// asks, and the single record line shows that "No" started nothing.
    /// </summary>
    [AvaloniaFact]
    public async Task ANewerVersionAsksAndOnlyYesStartsTheUpdater()
    {
        var record = StandIns();
        var app = AppContext.BaseDirectory;
        var manifest = Path.Combine(app, "data", "version.json");
        var version = File.ReadAllText(manifest);
        File.Copy(Path.Combine(app, "IxlaTo.dll"), Path.Combine(app, "IxlaTo.exe"), true);
        File.Copy(TestHost.Repo("stubs/GeneralUpdater.exe"), Path.Combine(app, "GeneralUpdater.exe"), true);
        try
        {
            var same = new MainWindowViewModel();
            await TestHost.WaitFor(() => same.AppTitleOwn == "IxlaTo ..::1.0.0::..", "the checked version in the title");

            // The manifest now names a newer version than the 1.0.0 shown above, so each view
            // model built afterwards asks.
            File.WriteAllText(manifest, """{ "major": 1, "minor": 1, "patch": 0 }""");
            foreach (var answer in new[] { "No", "Yes" })
            {
                _ = new MainWindowViewModel();
                await TestHost.WaitFor(() => App.MainWindow.OwnedWindows.Any(w => w.Title == "Nová verze k dispozici."), "the update question");
                var question = App.MainWindow.OwnedWindows.Single(w => w.Title == "Nová verze k dispozici.");
                Assert.Contains(question.GetLogicalDescendants().OfType<TextBox>(), t => t.Text?.Contains("nová verze 1.1.0") == true);
                Assert.Equal(WindowStartupLocation.CenterOwner, question.WindowStartupLocation);
                var button = ButtonWith(question, answer);
                button.Command.Execute(button.CommandParameter);
                // The test waits until this question has closed, so the Single lookup in the next
                // round finds only the new window.
                await TestHost.WaitFor(() => !App.MainWindow.OwnedWindows.Contains(question), "the answer");
            }
            await TestHost.WaitFor(() => File.ReadAllText(record).Length > 0, "the updater");
            Assert.Equal(["GeneralUpdater.exe started "], File.ReadAllLines(record));
        }
        finally
        {
            // Puts the manifest back even when an assertion fails.
            File.WriteAllText(manifest, version);
            File.Delete(Path.Combine(app, "IxlaTo.exe"));
            File.Delete(Path.Combine(app, "GeneralUpdater.exe"));
        }
    }
}
