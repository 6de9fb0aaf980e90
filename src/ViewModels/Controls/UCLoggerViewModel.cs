/*
 * Exposes the log and installer services to the logger control so that its view can bind to their
 * state directly; the view model holds no logic of its own.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.Services;

namespace IxlaTo.ViewModels.Controls
{
    public class UCLoggerViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Both services are resolved from the shared container when the object is created, so they
        /// must be registered before this view model is built.
        /// </summary>
        public ILogService LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();
        public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();

        #endregion

        #region Constructor

        public UCLoggerViewModel()
        {

        }

        #endregion


    }
}
