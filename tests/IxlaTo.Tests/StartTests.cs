/*
 * Shows a new main window with its own view model and checks the start page. It checks the
 * settings that TestHost wrote to settings.json, the local card and the donation block. It then
 * uses the menu buttons, found by their CommandParameter, to go to the FAQ page and back.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using IxlaTo.ViewModels;
using IxlaTo.Views;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IxlaTo.Tests;

public class StartTests
{
    [AvaloniaFact]
    public async Task MainWindowShowsTheListPageAndItsMenuSwitchesPages()
    {
        TestHost.Services();
        var viewModel = new MainWindowViewModel();
        var window = new MainWindow { DataContext = viewModel };
        window.Show();

        var list = Assert.IsType<LocalizationsViewModel>(viewModel.CurrentPage);
        Assert.Equal(("tester", "secret", true), (App.Settings.ws_username, App.Settings.ws_password, App.Settings.ws_isPrivate));
        await TestHost.WaitFor(() => window.GetVisualDescendants().OfType<PluginCard>().Any(c => (c.DataContext as Models.Project)?.name == "Local ZIP File"), "the Local ZIP File card");
        Assert.Single(window.GetVisualDescendants().OfType<DonationBlockView>());

        // Single throws unless exactly one button carries that parameter.
        Button Menu(string page) => window.GetVisualDescendants().OfType<Button>().Single(b => b.CommandParameter as string == page);
        Menu("faq").Command.Execute("faq");
        await TestHost.WaitFor(() => window.GetVisualDescendants().OfType<FaqView>().Any(), "the FAQ page");
        Menu("back").Command.Execute("back");
        // Going back restores the same list instance, not a new one.
        Assert.Same(list, viewModel.CurrentPage);
    }
}
