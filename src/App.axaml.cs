/*
 * Starts the desktop app once the framework is ready. It reads settings.json into the shared
 * App.Settings, builds the dependency container, installs it as the CommunityToolkit Ioc default,
 * resolves the main view model and shows MainWindow with it. It then creates the download and temp
 * folders. Settings and MainWindow are static fields, so other code reaches them without the
 * container. AppSettings round-trips its own public properties through JSON.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using IxlaTo.ViewModels;
using IxlaTo.Views;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Text.Json;

namespace IxlaTo;

public class App : Application
{
	/// <summary>
	/// Set only under a classic desktop lifetime, and stays null otherwise.
	/// </summary>
	public static MainWindow MainWindow;
	public static AppSettings Settings = new AppSettings();
	public static bool IsDebug = false;

	public override void Initialize()
	{
		AvaloniaXamlLoader.Load(this);
	}

	public override async void OnFrameworkInitializationCompleted()
	{
		if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
		{
			// The view models load their pages' data as they are built, from the addresses in the settings.
			Settings.ReadSetting();

			var services = new ServiceCollection();
			services.AddCommonServices();

			// Configure IoC
			var provider = services.BuildServiceProvider();
			// Ioc.Default accepts a single configuration. Statics.GetSpecialFolderPath resolves
			// services from it, so this must run before such calls.
			Ioc.Default.ConfigureServices(provider);

			var mainViewModel = provider.GetRequiredService<MainWindowViewModel>();
			var mainWindow = new MainWindow { DataContext = mainViewModel };
			MainWindow = mainWindow;
			desktop.MainWindow = mainWindow;
		}

		// Runs whatever the lifetime is, so the folders exist even when no desktop window was
		// created.
		Statics.PrepareFolders();

		base.OnFrameworkInitializationCompleted();
	}
}

/// <summary>
/// Property names double as the JSON keys in settings.json, so renaming one breaks files written
/// earlier.
/// </summary>
public class AppSettings
{
	public string token { get; set; }

	public string username { get; set; }

	public string password { get; set; }


	public string ws_token { get; set; }

	public string ws_username { get; set; }

	public string ws_password { get; set; }

	public bool ws_isPrivate { get; set; }

	// Where the outside services are; absent a value, the code's own address stays.
	public string api_url { get; set; }

	public string translations_url { get; set; }

	public string version_url { get; set; }

	public string qr_generator_url { get; set; }

	public AppSettings()
	{
	}

	public void ReadSetting()
	{
		string filename = "settings.json";
		if (File.Exists(filename))
		{
			// Default serializer options match keys by exact, case-sensitive name, and keys absent
			// from the file come back as null or false.
			AppSettings appsetting = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(filename));
			token = appsetting.token;
			ws_token = appsetting.ws_token;
			ws_username = appsetting.ws_username;
			ws_password = appsetting.ws_password;
			ws_isPrivate = appsetting.ws_isPrivate;
			password = appsetting.password;
			username = appsetting.username;
			api_url = appsetting.api_url;
			translations_url = appsetting.translations_url;
			version_url = appsetting.version_url;
			qr_generator_url = appsetting.qr_generator_url;
			// A missing translations_url keeps the built-in download address, and a present one
			// replaces it for every later download and online check.
			Statics.plugin_download_url = translations_url ?? Statics.plugin_download_url;
		}
	}

	public void Save()
	{
		string filename = "settings.json";
		// Serializes every public property, so a file saved here reads back through ReadSetting
		// with the same values.
		string appsetting = JsonSerializer.Serialize(this);
		File.WriteAllText(filename, appsetting);
	}
}
