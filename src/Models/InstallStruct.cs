/*
 * The shapes that the install instructions' JSON fills: the tasks run before and after, the files
 * applied, and general options.
 */
using IxlaTo.Enums;
using System.Collections.Generic;

namespace IxlaTo.Models;

/// <summary>
/// A package's INSTALL_INSTRUCTIONS.json.
/// </summary>
public class InstallStruct
{
    /// <summary>
    /// The list properties start empty, so a file that leaves out pre_tasks, modd_files or
    /// post_tasks still gives an empty list to loop over.
    /// </summary>
    public List<Modd_Task> pre_tasks { get; set; } = new();
    public List<Modd_Files> modd_files { get; set; } = new();
    public List<Modd_Task> post_tasks { get; set; } = new();
    /// <summary>
    /// This has no default, so it is null when the JSON leaves it out.
    /// </summary>
    public InstallGenerals generals { get; set; }
}

public class InstallGenerals
{
    public bool show_readme_after_install { get; set; }
}

public class Modd_Task
{
    public int priority { get; set; }
    public TaskType command { get; set; }
    public string source { get; set; }
    public string target { get; set; }
    public string extra { get; set; }
}

public class Modd_Files
{
    public string name { get; set; }
    public int priority { get; set; }
    public InstallType installType { get; set; }
    public bool optional { get; set; }
    public string originalMD5 { get; set; }
    public string modedMD5 { get; set; }
}
