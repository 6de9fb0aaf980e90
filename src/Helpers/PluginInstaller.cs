/*
 * Installs a localization package shipped as a zip archive. InstallLocalization reads
 * INSTALL_INSTRUCTIONS.json from the archive, empties and refills the shared temp unzip folder,
 * then runs the pre-tasks, the file entries and the post-tasks, each group sorted by priority.
 * Tasks go through ExecuteCommand, which resolves source and target paths and hands off to the
 * file, folder, process and binary helpers. File entries go through ProcessFile, which replaces a
 * file, patches it from a delta with MD5 checks and a .ORIG backup, or inserts it under the root
 * folder. Every step returns a level and a message that is forwarded to the caller's progress
 * reporter, and ERROR results are tallied. search_binary and size_file store numbers in the
 * dynamic variable handler, and write_binary tasks read them back as offsets, so the priorities
 * must put the search before the write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IxlaTo.Enums;
using IxlaTo.Models;
using static IxlaTo.Helper.BinaryHandler;
using System.Collections.Frozen;
using Avalonia.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.Services;

namespace IxlaTo.Helpers;

/// <summary>
/// Instalator Modu, všecko je tu v jednom flaku, musela bych vytvoit hromadu trid a ruznych properites a metod a v tom bych se pak ztratila.
/// </summary>
public class PluginInstaller
{
    /// <summary>
    /// Resolved from the application's service container when the object is built. The backup,
    /// process-wait and instruction-reading paths write log entries through it, separately from the
    /// progress reporter.
    /// </summary>
    public ILogService LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();
    /// <summary>
    /// Counts steps whose result level was ERROR; WARNING results are not counted. It is set only
    /// at declaration and only ever increased, so a second install on the same instance starts from
    /// the previous total.
    /// </summary>
    private int ERRORS = 0;
    /// <summary>
    /// Shared by every task of this instance. size_file and search_binary put values in under the
    /// task target name, and WriteBinary reads them back to use as a seek offset.
    /// </summary>
    private DynamicVariablesHandler _dynamicVariablesHandler = new();
    private bool BACKUP = true;
    /// <summary>
    /// Base for relative paths. Task paths starting with "./" and every file entry name are
    /// combined with it.
    /// </summary>
    string _ROOT_FOLDER = "";
    public PluginInstaller(string ROOT_FOLDER)
    {
        _ROOT_FOLDER = ROOT_FOLDER;
    }

    /// <summary>
    /// Returns the readme text when the instructions ask for it, otherwise an empty string. The
    /// same empty string is returned when no instructions can be read, after an ERROR report at 10.
    /// Progress is reported at fixed values: 20 for unzip, then 25, 45, 47, 48, then 50 for every
    /// step, and 100 at the end.
    /// </summary>
    public async Task<string> InstallLocalization(string zipFilename, InstallType installType, string game_root, IProgress<(LogLevel, int, string)> InstalationProgress, CancellationToken cancellationToken = default)
    {
        // Null here covers three cases: a missing archive, an archive with no instruction entry,
        // or any exception while reading or deserializing.
        var install_instructions = ReadInstallInstructions(zipFilename);

        if (install_instructions == null)
        {
            InstalationProgress.Report((LogLevel.ERROR, 10, $"Nepodporovaná verze lokalizace.."));
            return string.Empty;
        }

        // The temp folder is always recreated empty, so files left by an earlier install cannot be
        // picked up by replace, insert or .delta lookups.
        if (!Directory.Exists(Statics.download_temp_unzip_folder))
        {
            Directory.CreateDirectory(Statics.download_temp_unzip_folder);
        } 
        else 
        { 
            Directory.Delete(Statics.download_temp_unzip_folder, true); 
            Directory.CreateDirectory(Statics.download_temp_unzip_folder); 
        }

        // ProcessFile later reads replace, insert and .delta sources from this folder by entry
        // name, so extraction has to finish before the file loop. The cancellation token is
        // checked only inside this extraction, between entries.
        UnzipFiles(zipFilename, Statics.download_temp_unzip_folder, InstalationProgress, cancellationToken);

        InstalationProgress.Report((LogLevel.INFO, 25, $"Začínám upravovat originální soubory.."));

        InstalationProgress.Report((LogLevel.INFO, 45, $"Začínám zpracovávat ({install_instructions.pre_tasks.Count()}) Pre-Tasky."));
        // OrderBy is a stable sort, so tasks with equal priority keep their order from the JSON.
        foreach (var item in install_instructions.pre_tasks.OrderBy(d => d.priority))
        {
            // Only an ERROR result adds to the counter. A WARNING such as a missing source file is
            // reported but not counted.
            var resultExecuteCommand = await ExecuteCommand(item);
            ERRORS += (resultExecuteCommand.Item1 == LogLevel.ERROR) ? 1 : 0;
            InstalationProgress.Report((resultExecuteCommand.Item1, 50, resultExecuteCommand.Item2));
        }

        InstalationProgress.Report((LogLevel.INFO, 47, $"Začínám zpracovávat ({install_instructions.modd_files.Count()}) Souborů."));
        // File entries run after every pre-task has finished, so pre-tasks can prepare folders or
        // files that these entries rely on.
        foreach (var item in install_instructions.modd_files.OrderBy(s => s.priority))
        {
            var resultExecuteCommand = await ProcessFile(item);
            ERRORS += (resultExecuteCommand.Item1 == LogLevel.ERROR) ? 1 : 0;
            InstalationProgress.Report((resultExecuteCommand.Item1, 50, resultExecuteCommand.Item2));
        }

        InstalationProgress.Report((LogLevel.INFO, 48, $"Začínám zpracovávat ({install_instructions.post_tasks.Count()}) Post-Tasky."));
        // Post-tasks run last, after every file entry has been processed.
        foreach (var item in install_instructions.post_tasks.OrderBy(d => d.priority))
        {
            var resultExecuteCommand = await ExecuteCommand(item);
            ERRORS += (resultExecuteCommand.Item1 == LogLevel.ERROR) ? 1 : 0;
            InstalationProgress.Report((resultExecuteCommand.Item1, 50, resultExecuteCommand.Item2));
        }

        // The final level is WARNING when any step failed, so a partly failed install is still
        // reported as finished, at 100.
        string final_message = ERRORS > 0 ? $"Instalace byla dokončena s {ERRORS} chybami. Lokalizace nemusí fungovat správně.\nPřekontroluj si že instaluje opravdu na originální hru a bez modů." : $"Instalace byla dokončena bez chyb.";
        LogLevel final_level = ERRORS > 0 ? LogLevel.WARNING : LogLevel.INFO;
        InstalationProgress.Report((final_level, 100, final_message));
        // A missing generals section gives an empty string. Otherwise ReadComment is used only
        // when show_readme_after_install is set; it prefers the zip comment over a ReadME.html
        // entry.
        return (install_instructions.generals == null) ? "" : install_instructions.generals.show_readme_after_install ? ReadComment(zipFilename) : string.Empty;
    }

    /// <summary>
    /// Resolves both paths and then runs one command. Most file and folder cases catch their own
    /// exceptions and turn them into ERROR. The size_file, search_binary, write_binary parsing,
    /// run_file and unzip cases have no try here, so their exceptions leave this method.
    /// </summary>
    private async Task<(LogLevel, string)> ExecuteCommand(Modd_Task task) 
    {
        /* o task.priority nám jde, poořadí zpracování taskú */
        if (task.target == null) { task.target = ""; }
        if (task.source == null) { task.source = ""; }
        // Path.Combine does not normalize, so root "C:\Game" with source "./data/a.pak" gives
        // "C:\Game\./data/a.pak", which the file system resolves normally.
        var path_source = Path.Combine(_ROOT_FOLDER, task.source);
        var path_target = Path.Combine(_ROOT_FOLDER, task.target);
        // Only the "./" prefix makes a path relative to the root folder. "data/a.pak" without it
        // is used as given, and so resolves against the process's current directory.
        if (!task.source.StartsWith("./")) { path_source = task.source; }
        if (!task.target.StartsWith("./")) { path_target = task.target; }
        // A path containing both braces anywhere is resolved through Statics.GetSpecialFolderPath
        // and NormalizePath, and that result replaces the one built above.
        if(task.source.Contains("{") && task.source.Contains("}"))
        {
            var special = Statics.GetSpecialFolderPath(task.source);
            path_source = Statics.NormalizePath(special);
        }
        if (task.target.Contains("{") && task.target.Contains("}"))
        {
            var special = Statics.GetSpecialFolderPath(task.target);
            path_target = Statics.NormalizePath(special);
        }
        // Every case returns, so no case falls through to the next.
        switch (task.command)
        {
            case TaskType.move_file:
                {
                    try
                    {
                        // Moving overwrites an existing target. A missing source gives WARNING,
                        // not ERROR, so it does not raise the error count.
                        if (File.Exists(path_source)) { File.Move(path_source, path_target, true); return (LogLevel.INFO, $"({task.priority}:{task.command.ToString().ToUpper()}) Soubor {task.source} byl přesunut na {task.target}."); }
                        return (LogLevel.WARNING, $"({task.priority}:{task.command.ToString().ToUpper()}) Soubor {task.source} neexistuje a nemůže být přesunut na {task.target}.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})"); }
                }
            case TaskType.move_folder:
                {
                    try
                    {
                        // Directory.Move throws when the target already exists, which the catch
                        // reports as ERROR.
                        if (Directory.Exists(path_source)) { Directory.Move(path_source, path_target); return (LogLevel.INFO, $"({task.priority}:{task.command.ToString().ToUpper()}) Adresář {task.source} byl přesunut na {task.target}."); }
                        return (LogLevel.WARNING, $"({task.priority}:{task.command.ToString().ToUpper()}) Adresář {task.source} neexistuje a nemůže být přesunut na {task.target}.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})"); }
                }
            case TaskType.delete_folder:
                {
                    try
                    {
                        
                        // Deletes recursively and uses only the source path; the target is
                        // ignored.
                        if (Directory.Exists(path_source)) { Directory.Delete(path_source, true); return (LogLevel.INFO, $"({task.priority}:{TaskType.copy_folder.ToString().ToUpper()}) Adresář {task.source} byl smazán."); }
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.copy_folder.ToString().ToUpper()}) Adresář {task.source} neexistuje a nemůže být smazán.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})"); }
                }
            case TaskType.copy_folder:
                {
                    try
                    {
                        
                        if (Directory.Exists(path_source)) 
                        { 
                            // A missing source folder gives WARNING. Any exception from the copy
                            // helper becomes ERROR.
                            Statics.CopyDirectory(path_source, path_target, true); 
                            return (LogLevel.INFO, $"({task.priority}:{TaskType.copy_folder.ToString().ToUpper()}) Adresář {task.source} byl přesunut na {task.target}."); 
                        }
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.copy_folder.ToString().ToUpper()}) Adresář {task.source} neexistuje a nemůže být přesunut na {task.target}.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})"); }
                }
            case TaskType.copy_file:
                {
                    try
                    {
                        // Copying overwrites an existing target file.
                        if (File.Exists(path_source)) { File.Copy(path_source, path_target, true); return (LogLevel.INFO, $"({task.priority}:{TaskType.copy_file.ToString().ToUpper()}) Soubor {task.source} byl překopírován na {task.target}."); }
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.copy_file.ToString().ToUpper()}) Soubor {task.source} neexistuje a nemůže být zkopírován na {task.target}.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})"); }
                }
            case TaskType.new_file:
                {
                    try
                    {
                        // Creates an empty file at the source path. The writer returned by
                        // CreateText is disposed at once so the handle is not held. A missing
                        // parent folder throws, which becomes ERROR.
                        if (!File.Exists(path_source)) { File.CreateText(path_source).Dispose(); return (LogLevel.INFO, $"({task.priority}:{TaskType.new_file.ToString().ToUpper()}) Soubor {task.source} byl vytvořen."); }
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.new_file.ToString().ToUpper()}) Soubor {task.source} už existuje.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})"); }
                }
            case TaskType.new_folder:
                {
                    try
                    {
                        // CreateDirectory also creates any missing parent folders.
                        if (!Directory.Exists(path_source)) { Directory.CreateDirectory(path_source); return (LogLevel.INFO, $"({task.priority}:{TaskType.new_folder.ToString().ToUpper()}) Složka {task.source} byla vytvořena."); }
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.new_folder.ToString().ToUpper()}) Složka {task.source} už existuje.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})"); }
                }
            case TaskType.delete_file:
                {
                    try
                    {
                        if (File.Exists(path_source)) { File.Delete(path_source); return (LogLevel.INFO, $"({task.priority}:{TaskType.delete_file.ToString().ToUpper()}) Soubor {task.source} byl smazán."); }
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.delete_file.ToString().ToUpper()}) Soubor {task.source} neexistuje.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})"); }
                }
            case TaskType.wait_task:
                {
                    try
                    {
                        // extra holds whole seconds, so "5" waits 5000 ms. Text that is missing or
                        // not an integer makes int.Parse throw, which becomes ERROR. The message
                        // is returned only after the wait.
                        await Task.Delay(int.Parse(task.extra) * 1000);
                        return (LogLevel.INFO, $"({task.priority}:{TaskType.wait_task.ToString().ToUpper()}) Čekám {task.extra}s na další příkaz.");
                    }
                    catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {ex.Message})"); }
                }
            // An explicit unknown command is a WARNING and does not count as an error.
            case TaskType.unknown: { return (LogLevel.WARNING, $"Tento Command označen jako priorita {task.priority} není podporován."); }
            case TaskType.size_file:
                {
                    // FileInfo.Length throws for a missing file, and this case has no try.
                    var file_size = new FileInfo(path_source).Length;
                    // The size is stored only when the target contains "|", under the target text
                    // exactly as written.
                    if (task.target.Contains("|")) { _dynamicVariablesHandler.AddVariable(new DynamicVariable() { Name = task.target, Value = file_size }); return (LogLevel.INFO, $"({task.priority}:{TaskType.size_file.ToString().ToUpper()}) Velikost souboru je {file_size} a uložena do dynamické proměnné {task.target}."); }
                    return (LogLevel.INFO, $"({task.priority}:{TaskType.size_file.ToString().ToUpper()}) Velikost souboru je {file_size}.");
                }
            case TaskType.search_binary:
                {
                    // extra must be hex text, for example "0A1B" gives the two bytes 0x0A and
                    // 0x1B. Odd-length or non-hex text makes FromHexString throw a
                    // FormatException.
                    var pattern = Convert.FromHexString(task.extra);
                    return await ReadBinary(path_source, task, 0, pattern);
                }
            case TaskType.run_file:
                {
                    // RunFile reads task.source, so the resolved path is written back into the
                    // task before the call.
                    task.source = path_source;
                    return RunFile(task);
                }
            case TaskType.wait_proccess_finnish:
                {   
                    // The raw source text is used as the process name here, not a resolved path.
                    return await WaitForProcess(task);
                }
            case TaskType.wait_user_input:
                {
                    return (LogLevel.WARNING, $"Tento Command ({task.priority}:{task.command}) není podporován.");
                }
            case TaskType.decopress_file_zip:
                {
                    // The throwaway Progress object means UnzipFiles' own reports go nowhere.
                    // False comes back only when the extension is not exactly ".zip", and the
                    // comparison is case-sensitive.
                    if (!UnzipFiles(path_source, path_target, new Progress<(LogLevel, int, string)>())) { return (LogLevel.ERROR, $"({task.priority}:{TaskType.decopress_file_zip.ToString().ToUpper()}) Soubor {task.source} nemá koncovku .zip a nemůže být rozbalen."); }
                    return (LogLevel.INFO, $"({task.priority}:{TaskType.decopress_file_zip.ToString().ToUpper()}) Soubor {task.source} byla rozbalena do {task.target}.");
                }
            case TaskType.write_binary_bytes:
                {
                    // Same hex format as search_binary; the bytes are written as they are at the
                    // target offset.
                    byte[] bytes = Convert.FromHexString(task.extra);
                    return WriteBinary(path_source, task, bytes);
                }
            case TaskType.write_binary_int16:
                {
                    // Each numeric case parses extra as the type that WriteBinary will cast back
                    // to. Out-of-range text such as "70000" for int16 throws an OverflowException,
                    // and this case has no try.
                    return WriteBinary(path_source, task, short.Parse(task.extra));
                }
            case TaskType.write_binary_int32:
                {
                    return WriteBinary(path_source, task, int.Parse(task.extra));
                }
            case TaskType.write_binary_int64:
                {
                    return WriteBinary(path_source, task, long.Parse(task.extra));
                }
            case TaskType.write_binary_uint16:
                {
                    return WriteBinary(path_source, task, ushort.Parse(task.extra));
                }
            case TaskType.write_binary_uint32:
                {
                    return WriteBinary(path_source, task, uint.Parse(task.extra));
                }
            case TaskType.write_binary_uint64:
                {
                    return WriteBinary(path_source, task, ulong.Parse(task.extra));
                }
            case TaskType.write_binary_string:
                {
                    // The string and wstring cases pass the same text. WriteBinary picks the
                    // encoding from the command.
                    return WriteBinary(path_source, task, task.extra);
                }
            case TaskType.write_binary_wstring:
                {
                    return WriteBinary(path_source, task, task.extra);
                }
            // Any command without a case above is reported as an unsupported WARNING.
            default: { return (LogLevel.WARNING, $"Tento Command ({task.priority}:{task.command}) není podporován."); }
        }
    }
    /// <summary>
    /// Only search_binary is handled here. A found offset (zero or more) is stored under the task
    /// target for later write tasks, and a negative result counts as not found and gives ERROR.
    /// </summary>
    private async Task<(LogLevel, string)> ReadBinary(string file_source, Modd_Task task, int offset, dynamic value)
    {
        if (task.command == TaskType.search_binary)
        {
            var foundData = await UtilsBinary.FindPatternInFileAsync(file_source, (byte[])value);
            if (foundData >= 0)
            {
                _dynamicVariablesHandler.AddVariable(new DynamicVariable() { Name = task.target, Value = foundData });
                return (LogLevel.INFO, $"({task.priority}:{task.command.ToString().ToUpper()}) Data byla nalezena na offsetu {foundData} a uložena do dynamické proměnné {task.target}.");
            }
            else { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) Data ne-byla nalezena!"); }
        }
        // Every other command ends up here as ERROR.
        return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) Tento Command ({task.priority}:{task.command}) není podporován.");
    }
    /// <summary>
    /// The target is either a variable reference containing "|" or a plain decimal offset. For
    /// example "|hdr|" looks up "hdr", while "1024" seeks to byte 1024. The cast of value has to
    /// match the command, which holds because ExecuteCommand parsed extra into that same type.
    /// </summary>
    private (LogLevel, string) WriteBinary(string file_source, Modd_Task task, dynamic value)
    {
        try
        {
            long targetOffset = 0;
            // A reference to a variable that was never stored returns ERROR before the file is
            // opened.
            if (task.target.Contains("|")) { var variable_found = _dynamicVariablesHandler.GetVariable(task.target.Replace("|", "")); if (variable_found != null)  { targetOffset = variable_found.Value; } else { return (LogLevel.ERROR, $" Proměnná {task.target} nebyla nalezena! Přeskakuji.."); } } else { targetOffset = long.Parse(task.target); }
            // Little-endian order means an int32 of 1 is written as the bytes 01 00 00 00.
            Writer w = new Writer(file_source, Endian.Little);
            w.Seek(targetOffset);
            if (task.command == TaskType.write_binary_bytes) { w.Write((byte[])value); }
            else if (task.command == TaskType.write_binary_int16) { w.WriteInt16((short)value); }
            else if (task.command == TaskType.write_binary_int32) { w.WriteInt32((int)value); }
            else if (task.command == TaskType.write_binary_int64) { w.WriteInt64((long)value); }
            else if (task.command == TaskType.write_binary_uint16) { w.WriteUInt16((ushort)value); }
            else if (task.command == TaskType.write_binary_uint32) { w.WriteUInt32((uint)value); }
            else if (task.command == TaskType.write_binary_uint64) { w.WriteUInt64((ulong)value); }
            else if (task.command == TaskType.write_binary_string) { w.WriteString((string)value); }
            else if (task.command == TaskType.write_binary_wstring) { w.WriteUnicodeString((string)value); }
            // Reached only when every step above succeeded; any exception goes to the catch and
            // becomes ERROR.
            w.Close();
            return (LogLevel.INFO, $"({task.priority}:{task.command.ToString().ToUpper()}) Do Soubor {file_source} bylo zapsáno {value}.");
        }
        catch (Exception ex) { return (LogLevel.ERROR, $"({task.priority}:{task.command.ToString().ToUpper()}) {ex.Message}"); }
    }
    /// <summary>
    /// Moves the original file, rather than copying it, to name.ORIG and returns that path as the
    /// third item. The original path is then empty until the patcher writes it. An existing .ORIG
    /// stops the step with ERROR, so an earlier backup is never overwritten.
    /// </summary>
    private async Task<(LogLevel, string, string)> MakeBackupOriginalPatchedFile(string filename)
    {
        //async metoda která udela zalohu puvodniho souboru do doasneho pr.
        var filename_only = Path.GetFileName(filename);

        var fsource = filename;
        var ftarget = $"{filename}.ORIG";

        if (File.Exists(ftarget)) { return(LogLevel.ERROR, $"Soubor {ftarget} už existuje, nemůže být zálohován.", string.Empty); }
        
        if (File.Exists(filename)) 
        { 
            // ProcessFile relies on this being a move: a failed patch moves the .ORIG back, which
            // restores the file and removes the backup in one step.
            File.Move(fsource, ftarget, true); 
            return (LogLevel.INFO, $"Soubor {filename_only} byl zálohován.", ftarget); 
        }
        // ProcessFile checks that the file exists before calling, so this branch is reached only
        // if the file vanishes in between.
        return (LogLevel.ERROR, $"N/A", "");
    }
    /// <summary>
    /// Never returns ERROR, and the third item is always empty. A file that does not exist yet gets
    /// an empty name.IMPORT marker instead of a backup. Once that marker exists, no .ORIG is ever
    /// made for that path. Otherwise the file is copied to .ORIG only the first time, so the
    /// earliest original survives repeated installs.
    /// </summary>
    private async Task<(LogLevel, string, string)> MakeBackupOriginalReplacedInsertedFile(string filename)
    {
        //async metoda která udela zalohu originálního nebo puvodniho souboru.
        var filename_only = Path.GetFileName(filename);

        var fsource = filename;
        var ftarget = $"{filename}.ORIG";
        var ftarget_dump = $"{filename}.IMPORT";

        // One log entry object is reused for both messages below.
        IxlaTo.Models.LogModel lm = new IxlaTo.Models.LogModel() { LogLevel = IxlaTo.Enums.LogLevel.INFO, LogLevelMsg = $"{IxlaTo.Enums.LogLevel.INFO}", Message = "", ProjectName = "Manager" };

        if (!File.Exists(fsource) && !File.Exists(ftarget_dump)) 
        {
            File.Create(ftarget_dump).Dispose();
            lm.Message = $"Soubor {fsource} už neexistuje, ale je to import, proto byl vytvářen soubor import soubor.";
            LogService.LogManager(lm);
        }
        // A marker just created above also leads here, so a newly inserted file returns WARNING
        // without a .ORIG copy.
        if (File.Exists(ftarget_dump)) { return (LogLevel.WARNING,$"Soubor {fsource} byl zálohovan.",""); }

        // The copy keeps the original in place because the caller still reads it for the hash
        // check.
        if (!File.Exists(ftarget)) 
        { 
            File.Copy(fsource, ftarget, true);
            lm.Message = $"Soubor {fsource} byl zálohován.";
            lm.LogLevel = LogLevel.INFO;
            lm.LogLevelMsg = $"{LogLevel.INFO}";
            LogService.LogManager(lm);
        }
        return (LogLevel.INFO,$"Soubor {fsource} byl zálohovan.", "");
    }
    /// <summary>
    /// Polls by process name about once a second after a 2-second start delay. It returns INFO once
    /// a process that was seen has gone, ERROR at once if the first poll finds nothing, and ERROR
    /// after timeOut polls if the process is still running. For example, with extra "30" and a
    /// process that exits 5 seconds after the wait begins, the early polls see it and a later poll
    /// returns INFO.
    /// </summary>
    private async Task<(LogLevel, string)> WaitForProcess(Modd_Task task)
    {
        IxlaTo.Models.LogModel logger = new IxlaTo.Models.LogModel() { LogLevel = LogLevel.INFO, LogLevelMsg = $"{LogLevel.INFO}", Message = $"Začínám monitorovat process s nazvem {task.source}.", ProjectName = "Manager" };
        LogService.LogManager(logger);
        

        int running = 0;
        // extra is the timeout in seconds, and 100 is used when it is not an integer. A zero or
        // negative value skips the loop entirely, so only the timeout ERROR is returned, after the
        // 2-second delay.
        int timeOut = int.TryParse(task.extra, out int result) ? result : 100;
        
        // The limit is 3600 seconds; larger values are refused before any waiting.
        if (timeOut > 3600) { return (LogLevel.ERROR, $"Na proces s názvem {task.source} nemůžu čekat pokračovat protože je timeout({timeOut}) nastaven na více jak 1 hodinu."); }
        if(string.IsNullOrEmpty(task.source)) { return (LogLevel.ERROR, $"Proces nemá platný název, nemůžu pokračovat"); }

        // Gives a process started by an earlier run_file task time to appear before the first
        // poll.
        await Task.Delay(2000);
        for (int elapsedSeconds = 0; elapsedSeconds < timeOut; elapsedSeconds++)
        {
            // GetProcessesByName matches the name without its extension, for example "game" and
            // not "game.exe".
            var searchProcess = Process.GetProcessesByName(task.source);
            if (searchProcess.Length != 0)
            {
                // running counts the polls that saw the process, and only the first sighting is
                // logged.
                if (++running == 1)  { logger.Message = $"Process s názvem {task.source} byl nalazen a je monitorován."; LogService.LogManager(logger); }
            }
            //other cases
            else 
            { 
                // A process not seen on the very first poll is treated as never found, so it must
                // already be running by then.
                if (running > 0) { return (LogLevel.INFO, $"Proces s názvem {task.source} skončil a zdá se, že běžel úspěšně."); }
                else { return (LogLevel.ERROR, $"Proces s názvem {task.source} jsem bohužel nenašel."); }
            }
            await Task.Delay(1000);
        }
        return (LogLevel.ERROR, $"Proces s názvem {task.source} neskončil ale nemůžu pokračovat protože byl ukončen na základě nastaveného timeout {timeOut}.");
    }
    /// <summary>
    /// Picks one of four install types. The entry name is used both under the root folder and under
    /// the temp unzip folder. The parent folder is created first for every type. Any exception
    /// becomes ERROR, and a type matching none of the four branches falls through to CRITICAL.
    /// </summary>
    private async Task<(LogLevel, string)> ProcessFile(Modd_Files file)
    {
        //checenknout jestli ma soubor byt optional ci nikoliv.
        try
        {
            string file_path_original = Path.Combine(_ROOT_FOLDER, file.name);
            string directory = Path.GetDirectoryName(file_path_original);
            if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }

            if (file.installType == InstallType.replace) 
            { 
                // replace copies over the existing file with no backup and no hash check.
                File.Copy(Path.Combine(Statics.download_temp_unzip_folder, file.name), file_path_original, true); 
                return (LogLevel.INFO, $"Soubor {file.name} byl úspěšně nahrazen."); 
            }
            else if (file.installType == InstallType.patch) 
            {
                // A missing file is an ERROR unless the entry is optional, in which case the next
                // line returns WARNING and skips it.
                if(!Path.Exists(file_path_original) && !file.optional) 
                { 
                    return (LogLevel.ERROR, $"Soubor {file_path_original} neexistuje a nemůže být ignorován."); 
                }
                if (!Path.Exists(file_path_original)) { return (LogLevel.WARNING, $"Soubor {file_path_original} neexistuje, ale je volitelný, přeskakuji jej."); }

                // The delta sits next to the extracted entry with ".delta" added, so "data/a.pak"
                // uses "data/a.pak.delta".
                string file_patch_delta = Path.Combine(Statics.download_temp_unzip_folder, file.name + ".delta"); //path to delta file
                // Both hashes are upper-cased before comparing, so hex case in the JSON does not
                // matter.
                string hash = await Statics.GetMD5HashFromFileAsync(file_path_original);  //get hash from original file
                //Compare hash from original file, file_original.MD5  != file_patch.MD5 
                if (hash.ToUpper() != file.originalMD5.ToUpper()) 
                {
                    // A file that already matches the modded hash is skipped with WARNING, so
                    // running the install again does not patch twice.
                    if (hash.ToUpper() == file.modedMD5.ToUpper()) 
                    { 
                        return (LogLevel.WARNING, $"Soubor {file.name} se zdá být už počeštěn, přeskakuji jej."); 
                    } 
                    return (LogLevel.ERROR, $"Soubor {file.name} neodpovídá originálnímu souboru\n a očekává ({file.originalMD5.ToUpper()}), ale dostal ({hash.ToUpper()}).\n Soubor nemůže být počeštěn."); 
                }
                // After this step the original content is at .ORIG, and the patcher reads it from
                // there while writing the patched result to the original path.
                var (level, log, orig_filename) = await MakeBackupOriginalPatchedFile(file_path_original);   //Udelat zalohu originálního souboru
                
                if (level == LogLevel.ERROR) { return (LogLevel.ERROR, log); }
                var filePatcher = new FilePatcher(); //instanciovat FilePatcher
                // The patcher returns a success flag and a message, and that message becomes the
                // step result either way.
                var result = await filePatcher.ApplyPatchAsync(orig_filename, file_patch_delta, file_path_original); //patch file
                
                // On failure the .ORIG is moved back over the original path, restoring the
                // unpatched file.
                if(result.Item1) { return (LogLevel.INFO, result.Item2); }
                else { File.Move(orig_filename, file_path_original, true); return (LogLevel.ERROR, result.Item2); }
            }
            else if (file.installType == InstallType.insert) 
            {
                // insert copies the extracted entry itself, not a .delta file.
                string fullFilePathDelta = Path.Combine(Statics.download_temp_unzip_folder, file.name); //path to delta file
                if (File.Exists(file_path_original)) 
                {
                    // The backup comes before the hash check, so even a file that is already
                    // modded gets a .ORIG the first time.
                    var (level, log, orig_filename) = await MakeBackupOriginalReplacedInsertedFile(file_path_original);   //Udelat zalohu originálního souboru
                    if (level == LogLevel.ERROR) { return (LogLevel.INFO, log); }
                    
                    string hash = await Statics.GetMD5HashFromFileAsync(file_path_original);  //get hash from original file
                    // Compare hash from original file, file_original.MD5  != file_patch.MD5 
                    if (hash.ToUpper() == file.modedMD5.ToUpper()) 
                    {
                        return (LogLevel.WARNING, $"Soubor {file.name} už existuje a zdá se být už počeštěn, přeskakuju jej."); 
                    }
                    //copy new
                    File.Copy(fullFilePathDelta, file_path_original, true);
                    // Overwriting an existing file is reported as WARNING so the user sees that a
                    // file was replaced.
                    return (LogLevel.WARNING, $"Soubor {file.name} už existuje, ale byl úspěšně přepsán."); 
                }
                else 
                {
                    // The file does not exist here, so this call only creates the .IMPORT marker;
                    // its result is not used.
                    var (level, log, orig_filename) = await MakeBackupOriginalReplacedInsertedFile(file_path_original);   //Udelat zalohu originálního souboru
                    //copy new
                    File.Copy(fullFilePathDelta, file_path_original, true);
                    return (LogLevel.INFO, $"Soubor {file.name} byl úspěšně instalován.");
                }
            }
            else if (file.installType == InstallType.unknown) 
            { 
                // An explicit unknown type is ERROR. Any other value that matches no branch falls
                // through to CRITICAL below.
                return (LogLevel.ERROR, $"Tento typ instalace, či modifikace us {file.name} není podporován."); 
            }
        }
        catch (Exception ex) { return (LogLevel.ERROR, $"Něco se stalo: {ex.Message}");}
        return (LogLevel.CRITICAL, $"Něco se stalo a soubor nemůže být zprocesován! Neznámý typ installace!");
    }
    /// <summary>
    /// Expects task.source to be a resolved path and the target to hold the command-line arguments.
    /// It starts the file without waiting for it, so a wait_proccess_finnish task has to follow if
    /// later steps depend on the program finishing.
    /// </summary>
    private (LogLevel, string) RunFile(Modd_Task task) 
    {
        if (File.Exists(task.source))
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Disposing the Process object releases its handle only; the started program keeps
                // running.
                using (var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = task.source,
                        Arguments = $"{task.target}",
                    }
                })
                { process.Start(); return (LogLevel.INFO, $"Running: {task.source}"); };
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Process.Start can return null when no new process is started, hence the
                // null-conditional dispose.
                Process.Start(new ProcessStartInfo(task.source, task.target) { UseShellExecute = true })?.Dispose();
                return (LogLevel.INFO, $"Running: {task.source}");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // On macOS the file is handed to "open" and the target arguments are not passed
                // on.
                Process.Start("open", task.source);
                return (LogLevel.INFO, $"Running: {task.source}");
            }
            else { return (LogLevel.ERROR, $"Neznámá platforma, soubor {task.source} nemúže být puštěn."); }
        }
        else { return (LogLevel.ERROR, $"Soubor {task.source} neexistuje, proto jej nejde pustit."); }    
    }
    /// <summary>
    /// Returns the archive comment when it is not empty. Otherwise it returns the text of a
    /// root-level ReadME.html entry matched by full name, ignoring case. Any failure, or finding
    /// neither, gives an empty string.
    /// </summary>
    private string ReadComment(string archiveFile)
    {
        try
        {
            using var zipToOpen = ZipFile.OpenRead(archiveFile);
            
            if(!string.IsNullOrEmpty(zipToOpen?.Comment)) { return zipToOpen?.Comment; }

            foreach (var entry in zipToOpen.Entries)
            {
                // The full-name match means a ReadME.html inside a subfolder is not found.
                if (entry.FullName.Equals("ReadME.html", StringComparison.OrdinalIgnoreCase))
                {
                    using var installFile = new StreamReader(entry.Open());
                    return (installFile.ReadToEnd());
                }
            }
        }
        catch(Exception) { }
        return string.Empty;  
    }
    /// <summary>
    /// Finds INSTALL_INSTRUCTIONS.json at the archive root, ignoring case, and deserializes the
    /// first match. A missing archive is logged and gives null. Malformed JSON throws, is logged,
    /// and also gives null. The default serializer options match property names case-sensitively.
    /// </summary>
    private InstallStruct? ReadInstallInstructions(string archiveFile)
    {
        try
        { 
            if (File.Exists(archiveFile))
            {
                using var zipToOpen = ZipFile.OpenRead(archiveFile);
                {
                    foreach (var entry in zipToOpen.Entries)
                    {
                        if (entry.FullName.Equals("INSTALL_INSTRUCTIONS.json", StringComparison.OrdinalIgnoreCase))
                        {
                            using var installFile = new StreamReader(entry.Open());
                            // A JSON document that is just "null" also deserializes to null.
                            return (JsonSerializer.Deserialize<InstallStruct>(installFile.ReadToEnd()));
                        }
                    }
                }
            }
            else
            { 
                // This case is only logged, not sent to the progress reporter; the caller reports
                // the generic unsupported-version error.
                IxlaTo.Models.LogModel lm = new IxlaTo.Models.LogModel() { LogLevelMsg = IxlaTo.Enums.LogLevel.ERROR.ToString(), LogLevel = IxlaTo.Enums.LogLevel.ERROR, ProjectName = "Manager", Message = $"Soubor nenalezen. Neaní v názvu dvojtečka?? File: {archiveFile}" };
                LogService.LogManager(lm);
            }
        }
        catch(Exception ex) 
        {
            IxlaTo.Models.LogModel ls = new IxlaTo.Models.LogModel() { LogLevelMsg = IxlaTo.Enums.LogLevel.ERROR.ToString(), LogLevel = IxlaTo.Enums.LogLevel.ERROR, ProjectName = "Manager", Message = ex.Message };
            LogService.LogManager(ls);
        }
        return null;
    }
    /// <summary>
    /// Extracts every entry under extractPath and returns false only when the archive extension is
    /// not exactly ".zip"; ".ZIP" is rejected too. Files that already exist are overwritten.
    /// Entries are copied in 4096-byte chunks, and cancellation throws between entries, leaving
    /// files already written in place.
    /// </summary>
    private bool UnzipFiles(string archiveFile, string extractPath, IProgress<(LogLevel, int, string)> InstalationProgress, CancellationToken cancellationToken = default)
    {
        if(Path.GetExtension(archiveFile) != ".zip") { InstalationProgress.Report((LogLevel.ERROR, 20, $"Stahnutý soubor nemá správnou koncovku! Jiný typ není podporován.")); return false; }
        InstalationProgress.Report((LogLevel.INFO, 20, $"Začínám rozbalovaní archivu."));

        using (ZipArchive archive = ZipFile.OpenRead(archiveFile))
        {
            long totalBytes = 0;
            long processedBytes = 0;
            string extractRoot = Path.GetFullPath(extractPath);
            // The trailing separator keeps the prefix check strict. Without it, root "C:\tmp\x"
            // would also accept "C:\tmp\xother\a.txt".
            if (!Path.EndsInDirectorySeparator(extractRoot)) { extractRoot += Path.DirectorySeparatorChar; }

            // Calculate the total size of all entries to extract
            foreach (var entry in archive.Entries)
            {
                // Entry.Length is the uncompressed size, so the total counts bytes as written to
                // disk.
                totalBytes += entry.Length;
            }

            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Throws OperationCanceledException, which is not caught here or in
                // InstallLocalization.
                cancellationToken.ThrowIfCancellationRequested();
                string destinationPath = Path.GetFullPath(Path.Combine(extractRoot, entry.FullName));
                // An entry name like "../x.dll" resolves above the root, fails this check, and is
                // skipped with an ERROR report instead of being written.
                if (!destinationPath.StartsWith(extractRoot, StringComparison.Ordinal))
                {
                    InstalationProgress.Report((LogLevel.ERROR, 20, $"Soubor {entry.FullName} míří mimo cílovou složku, přeskakuji jej."));
                    continue;
                }

                // Zip directory entries have names ending in "/", and they only create a folder.
                if (entry.FullName.EndsWith("/"))
                {
                    Directory.CreateDirectory(destinationPath);
                }
                else
                {
                    // Creates the entry's parent folders, which the archive may not list as
                    // separate directory entries.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

                    using (Stream entryStream = entry.Open())
                    using (FileStream fileStream = File.Create(destinationPath))
                    {
                        byte[] buffer = new byte[4096];
                        int bytesRead;

                        while ((bytesRead = entryStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fileStream.Write(buffer, 0, bytesRead);
                            processedBytes += bytesRead;

                            // Calculate progress percentage
                            double progressPercentage = (double)processedBytes / totalBytes;
                        }
                    }
                }
            }
        }
        // Reports 100 even if some entries were skipped by the path check above.
        InstalationProgress.Report((LogLevel.INFO, 100, $"Rozbalovaní kompletní."));
        return true;
    }
}
