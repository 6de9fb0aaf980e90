/*
 * Holds shared helpers and global values used across the app: download and temp folder paths, the
 * translations server address, path placeholder expansion, per-OS link opening, file hashing and
 * CRC checks, cleanup of loosely quoted JSON text, and colors for project status and progress. The
 * static fields are mutable and shared by every caller. App.Settings.ReadSetting may overwrite
 * plugin_download_url, and App calls PrepareFolders at startup. GetSpecialFolderPath needs the Ioc
 * container that App configures.
 */
using Avalonia.Media;
using IxlaTo.Helpers;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.Models;
using IxlaTo.Services;
using IxlaTo.ViewModels;
using IxlaTo.Views;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IxlaTo;

public static class Statics
{
	/// <summary>
	/// Overwritten from settings.json when it holds translations_url. IsOnlineAsync probes this
	/// address.
	/// </summary>
	public static string plugin_download_url = "https://translations.example/";

	public static string plugin_download_username = "manager-download";

	public static string plugin_download_password = "YOUR_DOWNLOAD_PASSWORD";

	public static string download_folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloads");

	public static string application_root = AppDomain.CurrentDomain.BaseDirectory;

	/// <summary>
	/// The plugin and unzip folders both sit under download_temp_folder_root in the OS temp path.
	/// </summary>
	public static string download_temp_folder = Path.Combine(Path.GetTempPath(), "IxlaTo", "Plugins");

	public static string download_temp_folder_root = Path.Combine(Path.GetTempPath(), "IxlaTo");

	public static string download_temp_unzip_folder = Path.Combine(Path.GetTempPath(), "IxlaTo", "Unzip");

	/// <summary>
	/// Any 2xx response counts as online, and other status codes return false. Every exception (DNS
	/// failure, timeout, no network) also gives false, so callers never see a throw. The default
	/// HttpClient timeout applies.
	/// </summary>
	public static async Task<bool> IsOnlineAsync()
	{
		try
		{
			using var client = new HttpClient();
			var response = await client.GetAsync(plugin_download_url);
			return response.IsSuccessStatusCode; // Checks if the server responds
		}
		catch
		{
			return false; // No internet
		}
	}

	/// <summary>
	/// Replaces invalid file name characters with an underscore.
	/// </summary>
	/// <param name="fileName">The file name to be sanitized.</param>
	/// <returns>A new string with invalid characters replaced by underscores.</returns>
	public static string ReplaceInvalidFileNameChars(string fileName)
	{
		char[] invalidChars = Path.GetInvalidFileNameChars();
		// The invalid set depends on the platform, for example on Windows "a:b?.txt" becomes
		// "a_b_.txt", while on Linux only '/' and '\0' are replaced.
		foreach (char c in invalidChars)
		{
			fileName = fileName.Replace(c, '_'); // Replace each invalid character with an underscore
		}
		return fileName;
	}

	public static string GetSpecialFolderPath(string pathIn)
	{
		// Captures the text between one pair of braces, for example "{MY_DOCUMENTS}\Saves" yields
		// MY_DOCUMENTS.
		MatchCollection matches = Regex.Matches(pathIn, @"\{([^{}]*)\}");
		string variable_name = "";
		// Each match overwrites the previous one, so with several braced names only the last is
		// substituted and the others stay as written.
		foreach (Match match in matches)
		{
			variable_name = match.Groups[1].Value; // Extracts text within { }
		}
		string variable_name_in = "{" + variable_name + "}";
		switch (variable_name)
		{
			case "GAME_DIR":
				// Only GAME_DIR needs a service, and it is resolved from the global container at
				// call time, so this case fails if Ioc was not configured.
				IInstallatorService CurrentInstallator = Ioc.Default.GetRequiredService<IInstallatorService>();
				return pathIn.Replace(variable_name_in, CurrentInstallator.GameRoot);
			case "MY_APPLICATION_DATA_LOW":
				// Appending Low to the Local path turns a path ending in AppData\Local into
				// AppData\LocalLow.
				string local_low_appdata_path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low";
				return pathIn.Replace(variable_name_in, local_low_appdata_path);
			case "MY_APPLICATION_DATA_LOCAL":
				string local_appdata_path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				return pathIn.Replace(variable_name_in, local_appdata_path);
			case "MY_APPLICATION_DATA_ROAMING":
				string roaming_appdata_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				return pathIn.Replace(variable_name_in, roaming_appdata_path);
			case "MY_USER_PROFILE":
				string my_user_profile_path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				return pathIn.Replace(variable_name_in, my_user_profile_path);
			case "MY_DOCUMENTS":
				return pathIn.Replace(variable_name_in, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
			case "WINDOWS_DIR":
				return pathIn.Replace(variable_name_in, Environment.GetFolderPath(Environment.SpecialFolder.Windows));
			case "MY_FAVORITES":
				return pathIn.Replace(variable_name_in, Environment.GetFolderPath(Environment.SpecialFolder.Favorites));
			default:
				// Unknown names, and paths with no braces (variable_name stays empty), come back
				// unchanged.
				return pathIn;
		}
	}

	public static void OpenLinkOrUrl(object urlObj)
	{
		// An argument that is not a string becomes null here.
		var url = urlObj as string;
		// On Windows the shell opens the target, so URLs and file paths both go to their default
		// handlers. Linux hands the string to x-www-browser and macOS to open.
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			// Correct usage for .NET Core
			using var process = new System.Diagnostics.Process
			{
				StartInfo = new ProcessStartInfo
				{
					UseShellExecute = true,
					FileName = url
				}
			};
			process.Start();
			return;
		}

		if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
		{
			System.Diagnostics.Process.Start("x-www-browser", url);
			return;
		}

		if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
		{
			System.Diagnostics.Process.Start("open", url);
			return;
		}

		// Reached only on an OS that is none of the three checked, whatever the URL holds.
		throw new ArgumentException("invalid url: " + url);
	}

	public static string ShortReadMeMethod(string readme)
	{
		if (!string.IsNullOrEmpty(readme))
		{
			string readmeClear;
			// A 150-character text becomes its first 100 characters plus "...", while 100
			// characters or fewer stay whole.
			readmeClear = readme.Length > 100 ? readme.Substring(0, 100) + "..." : readme;
			readmeClear = string.IsNullOrEmpty(readmeClear) ? "Žádný další info" : readmeClear;
			// Wraps the text in a white-text div and then turns p tags into div tags.
			readmeClear = "<div style='color:#FFFFFF'>" + readmeClear + "</div>";
			readmeClear = readmeClear.Replace("<p>", "<div>");
			readmeClear = readmeClear.Replace("</p>", "</div>");

			return readmeClear;
		}
		else
		{
			return "";
		}
	}

	/// <summary>
	/// Turns unquoted keys into quoted ones, for example {id:5,filename:"a.zip"} becomes
	/// {"id":5,"filename":"a.zip"}.
	/// </summary>
	public static string PreprocessJson(string jsonString)
	{
		// Replace "id:" and "filename:" or "crc32:" to make the JSON string more "standard" json
		jsonString = jsonString.Replace("id:", "\"id\":")
							   .Replace("filename:", "\"filename\":")
							   .Replace("crc32:", "\"crc32\":");

		// Keys that were already quoted get doubled by the replacements above ("id": becomes
		// ""id"":), and this collapses them back to one quote.
		jsonString = jsonString.Replace("\"\"", "\"");

		return jsonString;
	}

	public static async Task<string> GetMD5HashFromFileAsync(string filePath)
	{
		using (var md5 = MD5.Create())
		{
			using (var stream = File.OpenRead(filePath))
			{
				// Hashing runs on a pool thread. The result is lowercase hex without dashes, for
				// example bytes 0xAB 0x01 give "ab01", so 32 characters for MD5.
				var hashBytes = await Task.Run(() => md5.ComputeHash(stream));
				var hashString = BitConverter.ToString(hashBytes).Replace("-", String.Empty).ToLower();
				return hashString;
			}
		}
	}

	/// <summary>
	/// Takes a bare braced token, not a path, and returns only the folder. Unknown tokens give an
	/// empty string.
	/// </summary>
	public static string InstallVariable(string variableName)
	{
		switch (variableName)
		{
			case "{USER_HOME_DIR}":
				string storedDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				// On Linux and macOS the home token resolves to the documents folder instead of
				// the profile folder.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
				{
					storedDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
				{
					storedDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				}

				return storedDir;
			case "{APP_DIR}":
				string dir;
				dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				// On Windows the result is the roaming application data folder, and elsewhere it
				// is the app's own base directory.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				}
				else
				{
					dir = AppContext.BaseDirectory;
				}
				return dir;
			case "{TEMP_DIR}":
				return Path.GetTempPath();
			default:
				return "";
		}
	}

	public static async Task<string> GetCRC32HashFromFile(string filename)
	{
		var ch = new Hash_Crc32();
		// Runs off the calling thread, and the string is whatever Hash_Crc32 produces, the same
		// form CheckCRC32 compares against.
		return await Task.Run(() => ch.ComputeFileChecksum(filename));
	}

	/// <summary>
	/// Each folder is created only when missing. Because CreateDirectory also builds parents, the
	/// root already exists after the Plugins folder is made.
	/// </summary>
	public static void PrepareFolders()
	{
		if (!Directory.Exists(download_folder))
			Directory.CreateDirectory(download_folder);

		if (!Directory.Exists(download_temp_folder))
			Directory.CreateDirectory(download_temp_folder);

		if (!Directory.Exists(download_temp_folder_root))
			Directory.CreateDirectory(download_temp_folder_root);

		if (!Directory.Exists(download_temp_unzip_folder))
			Directory.CreateDirectory(download_temp_unzip_folder);
	}

	public static string FixTheDownloadName(string filename, string version)
	{
		// "My Game: Part 2" with version "1.0" gives "MyGame_Part2_1.0.zip".
		return filename.Replace(" ", "").Replace(":", "_") + "_" + version + ".zip";
	}

	/// <summary>
	/// Converts the first letter of a string to uppercase and replaces underscores with slashes.
	/// </summary>
	/// <param name="input">The string to convert.</param>
	/// <returns>The string with the first letter in uppercase.</returns>
	public static string FirstLetterToUpper(string input)
	{
		if (string.IsNullOrEmpty(input))
			return input;

		// "game_data" gives "Game/data", and every underscore is replaced, not only the first.
		return (char.ToUpper(input[0]) + input.Substring(1)).Replace("_", "/");
	}

	public static SolidColorBrush GetProjectStateSolidColorBrush(Project project)
	{
		// Status matches exact, case-sensitive text, and any unlisted status gets the same red as
		// the first case.
		switch (project.status)
		{
			case "PŘEKLÁDÁ SE":
				return new SolidColorBrush(Colors.Red, 1);
			case "ALPHA":
				return new SolidColorBrush(Colors.Blue, 1);
			case "VEŘEJNÁ VERZE":
				return new SolidColorBrush(Colors.Green, 1);
			case "OPEN BETA":
				return new SolidColorBrush(Colors.Violet, 1);
			default:
				return new SolidColorBrush(Colors.Red, 1);
		}
	}
	/// <summary>
	/// Bands are 0–30 red, 31–50 orange-red, 51–75 orange, 76–90 yellow-green and above 90 green,
	/// so 45 is orange-red. Negative values also fall through to green.
	/// </summary>
	public static SolidColorPaint GetProjectStateSolidColorPaint(int percent)
	{
		if (percent >= 0 && percent <= 30)
		{
			return new SolidColorPaint(SKColors.Red);
		}
		if (percent > 30 && percent <= 50)
		{
			return new SolidColorPaint(SKColors.OrangeRed);
		}
		if (percent > 50 && percent <= 75)
		{
			return new SolidColorPaint(SKColors.Orange);
		}
		if (percent > 75 && percent <= 90)
		{
			return new SolidColorPaint(SKColors.YellowGreen);
		}
		return new SolidColorPaint(SKColors.Green);
	}
	/// <summary>
	/// The checksum is compared as an exact string, so case and leading zeros must match
	/// Hash_Crc32's output. On a mismatch the file is deleted by default, and a failed delete is
	/// ignored.
	/// </summary>
	public static bool CheckCRC32(string filename, string crc32, bool ifWrongDeleteFile = true)
	{
		try
		{
			var ch = new Hash_Crc32();
			string file_hash = ch.ComputeFileChecksum(filename);
			if (crc32 != file_hash)
			{
				if (ifWrongDeleteFile)
				{
					try
					{
						File.Delete(filename);
					}
					catch (Exception)
					{

					}
				}
				return false;
			}
			return true;
		}
		catch (Exception ex)
		{
			//IOException
			if (ex.HResult == -2147024864)
			{
				// That one error code counts as a pass and the file is kept. Every other exception
				// reports failure without deleting.
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// The drive name must match exactly, ignoring case, in the drive's root form, such as "C:\" on
	/// Windows or "/" on Linux. No match gives 0, the same value as a full drive.
	/// </summary>
	public static long GetFreeSpaceonDrive(string driveIn)
	{
		DriveInfo[] drives = DriveInfo.GetDrives();
		foreach (DriveInfo drive in drives)
		{
			if (driveIn.Equals(drive.Name, StringComparison.OrdinalIgnoreCase))
			{
				return drive.TotalFreeSpace;
			}
		}
		return 0;
	}

	/// <summary>
	/// Splitting on both separators and rejoining turns '/' into '\' on Windows. GetFullPath then
	/// resolves . and .. and makes relative paths absolute against the current directory, so
	/// "C:/a/./b/../c" becomes "C:\a\c".
	/// </summary>
	public static string NormalizePath(string path)
	{
		if (!string.IsNullOrEmpty(path))
		{
			// Split the path into its individual components
			var components = path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

			// Join the components with the platform's separator, keeping the root
			path = string.Join(Path.DirectorySeparatorChar, components);

			// Normalize the resulting path
			path = Path.GetFullPath(path);

			return path;
		}
		return path;

	}
	/// <summary>
	/// Copy directory with all module files a sub directories
	/// </summary>
	/// <param name="sourceDir"></param>
	/// <param name="destinationDir"></param>
	/// <param name="recursive"></param>
	/// <exception cref="DirectoryNotFoundException"></exception>
	public static void CopyDirectory(string sourceDir, string destinationDir, bool recursive = true)
	{
		// Get information about the source directory
		var dir = new DirectoryInfo(sourceDir);

		// Check if the source directory exists
		if (!dir.Exists)
		{
			// The check happens before anything is created, so a missing source leaves the
			// destination untouched.
			throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);
		}

		// Cache directories before we start copying
		DirectoryInfo[] dirs = dir.GetDirectories();

		// Create the destination directory
		Directory.CreateDirectory(destinationDir);

		// Get the files in the source directory and copy to the destination directory
		foreach (FileInfo file in dir.GetFiles())
		{
			string targetFilePath = Path.Combine(destinationDir, file.Name);
			// Existing files with the same name are overwritten, and files present only in the
			// destination remain.
			file.CopyTo(targetFilePath, true);
		}

		// If recursive and copying subdirectories, recursively call this method
		if (recursive)
		{
			foreach (DirectoryInfo subDir in dirs)
			{
				string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
				CopyDirectory(subDir.FullName, newDestinationDir, true);
			}
		}
	}

	/// <summary>
	/// Function for testing if exe file exists so just simple test
	/// </summary>
	/// <param name="LocalExeFilename"></param>
	/// <returns></returns>
	public static bool TestExeFileValidity(string LocalExeFilename)
	{
		// Only existence is tested, and a null or empty name gives false.
		bool istestvalid = false;

		if (!string.IsNullOrEmpty(LocalExeFilename))
			if (File.Exists(LocalExeFilename))
				istestvalid = true;

		return istestvalid;
	}
}
