/*
 * Backs the donation page. A command takes a country code and builds a URL to a remote QR-code
 * generator for a bank transfer, which the view shows through the image property, while two flags
 * record which payment variant is active. Other commands copy a given text to the window's
 * clipboard and open a PayPal donation URL, falling back to an error message box on unsupported
 * systems. Each QR attempt is logged, as info on success or as an error with the exception.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using IxlaTo.Enums;
using IxlaTo.Models;
using IxlaTo.Services;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace IxlaTo.ViewModels;

public partial class DonationPageViewModel : ViewModelBase
{
    private ILogService Log { get; set; }

    [ObservableProperty]
    private bool isCZPayment;

    [ObservableProperty]
    private bool isSKPayment;

    /// <summary>
    /// Amount in CZK; the SK variant derives its EUR amount from it.
    /// </summary>
    [ObservableProperty]
    private int donationAmount = 100;

    /// <summary>
    /// Starts as a bundled asset path; a generated URL replaces it.
    /// </summary>
    [ObservableProperty]
    private string qRCodeImage = "Assets/NoImageData.png";

    [ObservableProperty]
    private bool isQRCodeVisible = false;

    public DonationPageViewModel()
    {
        Log = Ioc.Default.GetRequiredService<ILogService>();
    }

    [RelayCommand]
    public void GenerateQRCode(string country)
    {
        // One log entry is reused: its message and level are overwritten below depending on
        // success or failure.
        LogModel log = new ()
        {
            ProjectName = "GenerateQRCode",
            LogLevel = LogLevel.INFO,
            Message = "Generating QR Code"
        };

        try
        {
            var message = "Podpora tymu";
            var qrHost = App.Settings.qr_generator_url ?? "https://api.paylibo.com";
            // Any value other than "cz", including null, selects the SK variant.
            if (country == "cz")
            {
                IsCZPayment = true;
                IsSKPayment = false;

                var currency = "CZK"; // CZK, EUR, USD
                var bankCode = "2010";
                var accountNumber = "accountNumber=1234567890";
                var qrUrl = $"{qrHost}/paylibo/generator/czech/image?{accountNumber}&bankCode={bankCode}&amount={DonationAmount.ToString()}&currency={currency}&vs=3333&message={message}";
                QRCodeImage = qrUrl;

            }
            else
            {
                IsCZPayment = false;
                IsSKPayment = true;

                // Converts by integer division by 23, so the default 100 CZK becomes 4 EUR and any
                // amount under 23 becomes 0.
                var qrUrl = $"{qrHost}/paylibo/generator/image?iban=CZ0020100000001234567890&bic=FIOBCZPPXXX&amount={(DonationAmount / 23).ToString()}&currency=EUR&message={message}";

                QRCodeImage = qrUrl;
            }
            log.Message = "QR URL: " + QRCodeImage;
            Log.LogManager(log);
        }
        catch (Exception ex)
        {
            log.LogLevel = LogLevel.ERROR;
            log.Exception = ex;
            Log.LogManager(log);
        }
    }

    [RelayCommand]
    private async Task SetClipboard(string data)
    {
        var topLevel = TopLevel.GetTopLevel(App.MainWindow);
        var clipboard = topLevel?.Clipboard;
        // The clipboard belongs to the top level that hosts the main window; the text is stored
        // under the plain-text format.
        await clipboard?.SetTextAsync(data);
    }

    [RelayCommand]
    private async void GeneratePayPal()
    {
        var url = "https://www.paypal.com/cgi-bin/webscr";
        url += $"?cmd=_donations&business=paypal@donations.example&lc=CZ&item_name=Podpora%20tymu&currency_code=CZK&amount={DonationAmount.ToString()}&bn=PP%2dDonationsBF";

        // Windows hands the URL to the shell, Linux to x-www-browser and macOS to open; any other
        // system gets the error dialog instead.
        if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            var processInfo = new ProcessStartInfo(url)
            {
                UseShellExecute = true
            };

            using var process = Process.Start(processInfo);
        }
        else if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            using var process = Process.Start("x-www-browser", url);
        }
        else if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            using var process = Process.Start("open", url);
        }
        else
        {
            var msg = await MessageBoxManager.GetMessageBoxStandard(
                "Genrovaní linku pro PayPal", 
                $"Nepodporovaný OS. :( Prosím použij Bankovní účet.", 
                ButtonEnum.Ok,
                Icon.Error,
                windowStartupLocation: WindowStartupLocation.CenterOwner).ShowAsync();
        }
    }
}
