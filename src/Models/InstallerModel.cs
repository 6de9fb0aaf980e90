using System.Collections.Generic;

namespace IxlaTo.Models;

/// <summary>
/// The Installer.hook file that starts the program as a standalone installer.
/// </summary>
public class InstallerModel
{
    public string title { get; set; }
    public string name { get; set; }
    /// <summary>
    /// The read-me text, or a "./" path to a file holding it.
    /// </summary>
    public string title_read_me { get; set; }
    public string image_hero { get; set; }
    public string image_cover { get; set; }
    /// <summary>
    /// The bundled package, relative to the application folder.
    /// </summary>
    public string data_file { get; set; }
    public string version { get; set; }
    public string release_date { get; set; }
    /// <summary>
    /// Each entry is "label|link".
    /// </summary>
    public List<string> buttons { get; set; } = new();
    public List<string> links { get; set; } = new();
    public List<string> tags { get; set; } = new();
    public int install_type { get; set; }
    public double size_mb { get; set; }
}
