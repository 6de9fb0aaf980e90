/*
 * Lets the user pick the translation archive through a file picker that offers .zip and .tmp files
 * or any file. The chosen path replaces PathToZip in the installer service, including the bundled
 * path that LoadZipData sets, and the choice is logged.
 */
using Avalonia.Controls;
using IxlaTo.Models;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.Enums;
using IxlaTo.Services;
using System.Buffers;
using System.Net.Http;

namespace IxlaTo.ViewModels.Controls
{
	public partial class UCBrowseZIPFileViewModel : ViewModelBase
	{

        public ILogService LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();
        public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();

        [RelayCommand]
        private async Task BrowseZip()
        {
            FilePickerFileType Compressed_Files = new("Compressed Files")
            {
                Patterns = new[] { "*.zip", "*.tmp" },
            };

            TopLevel topLevel = TopLevel.GetTopLevel(App.MainWindow);
            var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Instalační data pro " + InstallatorService.ProjectName,
                AllowMultiple = false,
                FileTypeFilter = new[] { Compressed_Files, FilePickerFileTypes.All }
            });
            // Cancelling returns no files, so the earlier archive path is kept.
            if (files.Count >= 1)
            {
                InstallatorService.PathToZip = files[0].Path.LocalPath;
                var log = new LogModel()
                {
        	        LogLevelMsg = LogLevel.INFO.ToString(),
        	        LogLevel = LogLevel.INFO,
        	        ProjectName = "Manager",
                    Message = "Vybral si zip soubor "+files[0].Name
                };
                LogService.LogManager(log);

            }
        }
    }
}
