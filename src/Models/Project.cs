using IxlaTo.Enums;
using System;
using System.Collections.Generic;

namespace IxlaTo.Models;

/// <summary>
/// A localization project as the portal's /projects endpoint lists it.
/// </summary>
public class Project
{
    public int id { get; set; }
    public string name { get; set; }
    public string status { get; set; }
    public string hero_image { get; set; }
    /// <summary>
    /// Relative to the download base, or a full address.
    /// </summary>
    public string thumbnail { get; set; }
    public string story { get; set; }
    public string install_tutorial { get; set; }
    /// <summary>
    /// The manager lists only projects with 1 or 3.
    /// </summary>
    public int is_manager { get; set; }
    public int tenant_id { get; set; }
    public int translation_progress { get; set; }
    public int proofreading_progress { get; set; }
    public int testing_progress { get; set; }
}

/// <summary>
/// One page of projects.
/// </summary>
public class Projects
{
    public List<Project> data { get; set; } = new();
    public int last_page { get; set; }
}

/// <summary>
/// One uploaded version of a project's localization.
/// </summary>
public class ProjectData
{
    public int id { get; set; }
    public string exe_name { get; set; }
    public string version { get; set; }
    public DateTime updated_at { get; set; }
    public InstallType install_type { get; set; }
    /// <summary>
    /// In megabytes.
    /// </summary>
    public double size { get; set; }
    /// <summary>
    /// The package's path under the download base.
    /// </summary>
    public string file_path { get; set; }
}
