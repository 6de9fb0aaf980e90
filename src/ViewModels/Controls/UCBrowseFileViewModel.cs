/*
 * Lets the user pick the game folder with the window's folder picker. The chosen local path is
 * stored as the installer service's GameRoot, and the choice is logged.
 */
using Avalonia.Controls;
using IxlaTo.Models;
using System;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using IxlaTo.Services;
using IxlaTo.Enums;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System.Threading.Tasks;
using System.Reflection.Metadata;
using IxlaTo.ViewModels;

namespace IxlaTo.ViewModels.Controls
{
	public partial class UCBrowseFileViewModel : ViewModelBase
	{
        public ILogService LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();
        public IInstallatorService InstallatorService { get; set; } = Ioc.Default.GetRequiredService<IInstallatorService>();

        [RelayCommand]
        private async Task BrowseGameRoot()
        {
            TopLevel topLevel = TopLevel.GetTopLevel(App.MainWindow);
            var files = await topLevel?.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                AllowMultiple = false,
            });
            // If the user cancels, the list is empty, so GameRoot and the log stay unchanged.
            if (files.Count >= 1)
            {
                // LocalPath turns the picker's URI into an ordinary file system path.
                InstallatorService.GameRoot = files[0].Path.LocalPath;
                var log = new LogModel()
                {
        	        LogLevelMsg = LogLevel.INFO.ToString(),
        	        LogLevel = LogLevel.INFO,
        	        ProjectName = "Manager",
                    Message = "Vybral si cestu ke hře: "+files[0].Name,
                };
                LogService.LogManager(log);
            }
        }
    }
}
