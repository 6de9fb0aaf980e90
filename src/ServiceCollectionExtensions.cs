using IxlaTo.Services;
using IxlaTo.ViewModels;
using IxlaTo.ViewModels.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace IxlaTo;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// The services are shared. The UC*ViewModel classes read the services' state when they are built,
    /// so each view gets a new one.
    /// </summary>
    public static void AddCommonServices(this IServiceCollection services)
    {
        services.AddSingleton<HttpService>();
        services.AddSingleton<IAPIService, APIService>();
        services.AddSingleton<ILogService, LogService>();
        services.AddSingleton<IInstallatorService, InstallatorService>();

        services.AddSingleton<MainWindowViewModel>();
        services.AddTransient<UCBrowseFileViewModel>();
        services.AddTransient<UCBrowseZIPFileViewModel>();
        services.AddTransient<UCButtonsViewModel>();
        services.AddTransient<UCHeroViewModel>();
        services.AddTransient<UCLinksViewModel>();
        services.AddTransient<UCLoggerViewModel>();
        services.AddTransient<UCProjectDetailsViewModel>();
    }
}
