/*
 * Gives the project-details control access to the shared services and a command that opens the
 * selected project's install tutorial in a modal read-me window.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Services;
using IxlaTo.Views;
using System;
using System.Threading.Tasks;

namespace IxlaTo.ViewModels.Controls
{
    public partial class UCProjectDetailsViewModel : ViewModelBase
    {
        #region Properties

        public ILogService LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();
        public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();

        #endregion

        #region Constructor

        public UCProjectDetailsViewModel()
        {
        }

        #endregion

        #region Commands

        [RelayCommand]
        public async Task ShowReadMe()
        {
            // Requires a selected project with a name; the null-forgiving operators carry no
            // guard, so a missing selection or name throws here.
            ReadMeMoreView readMeMoreView = new ReadMeMoreView(InstallatorService.SelectedProject!.name!, InstallatorService.SelectedProject.install_tutorial);
            // The dialog is modal over the main window, which must already be set, and the
            // command's task completes only after the dialog closes.
            await readMeMoreView.ShowDialog(App.MainWindow!);
        }

        #endregion

    }
}
