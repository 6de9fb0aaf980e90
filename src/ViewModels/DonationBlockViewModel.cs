/*
 * Drives the donation banner: on construction it replaces the default progress with a fixed
 * percentage and picks a bar colour from its range. One command hides the banner through the
 * shared installer service, and another asks the main window's view model to navigate to the
 * donation page.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Services;

namespace IxlaTo.ViewModels;

public partial class DonationBlockViewModel : ViewModelBase
{
    public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();

    [ObservableProperty]
    private int percentProgress = 28;

    [ObservableProperty]
    private SolidColorBrush progressColor = new SolidColorBrush(Colors.MediumVioletRed);

    [ObservableProperty] 
    private int borderProgressBarWidth;

    public DonationBlockViewModel()
    {
        LoadDonationBlock();
    }

    private void LoadDonationBlock()
    {
        // Fixed value; 59 lands in the 50–79 band, so the bar becomes orange.
        var donation = 59;
        PercentProgress = donation;

        // Values outside 0–100 fall through to grey.
        if (donation >= 0 && donation < 50) { ProgressColor = new SolidColorBrush(Colors.Red); }
        else if (donation >= 50 && donation < 80) { ProgressColor = new SolidColorBrush(Colors.Orange); }
        else if (donation >= 80 && donation <= 100) { ProgressColor = new SolidColorBrush(Colors.Green); }
        else { ProgressColor = new SolidColorBrush(Colors.Gray); }
    }

    [RelayCommand]
    private void CloseBlock()
    {
        InstallatorService.IsDonationBarVisible = false;
    }

    [RelayCommand]
    private void SupportGroup()
    {
        var model = App.MainWindow.DataContext as MainWindowViewModel;
        model?.NavigateToOthers("donation");
    }
}
