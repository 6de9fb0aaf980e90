/*
 * Backs the reference-links control: it becomes visible only if the installer service already
 * holds reference links when the view model is built, and it opens whichever link the view passes
 * to its command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Views.Controls;

namespace IxlaTo.ViewModels.Controls
{
    public partial class UCLinksViewModel : ViewModelBase
    {
        #region Properties

        public Services.IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<Services.IInstallatorService>();

        [ObservableProperty]
        private bool _IsVisible;

        #endregion

        #region Constructor

        public UCLinksViewModel()
        {
            // This is checked once, in the constructor; nothing in this class re-evaluates
            // IsVisible when links are added later.
            if (InstallatorService.RefLinks.Count > 0)
            {
                IsVisible = true;
            }
        }

        #endregion

        #region Commands

        [RelayCommand]
        public void GoToLink(string link)
        {
            // The link string comes from the view as the command parameter, and the shared helper
            // opens it.
            Statics.OpenLinkOrUrl(link);
        }

        #endregion

    }
}
