/*
 * Installs a localization package from a zip archive into a game folder, driven by an
 * INSTALL_INSTRUCTIONS.json entry inside that archive. InstallLocalization reads the instructions
 * and clears the temp unzip folder. In insert mode it then extracts the archive straight into the
 * game root. In any other mode it extracts into the temp folder and runs pre-tasks, per-file
 * processing and post-tasks, each group sorted by priority. ExecuteCommand resolves task paths and
 * dispatches on the task type, while ProcessFile checks MD5 hashes and then patches, copies or
 * replaces one game file. Every step reports a (level, progress, message) tuple, and ERROR results
 * add to the shared ERRORS count behind the final summary.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.Enums;
using IxlaTo.Helper;
using IxlaTo.Models;
using IxlaTo.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace IxlaTo.Helpers
{
    /// <summary>
    /// Task paths starting with "./" and every file name in the instructions resolve against the
    /// root folder given to the constructor. The game_root argument of InstallLocalization is used
    /// only for insert-mode extraction.
    /// </summary>
    public class PluginUnInstaller
    {
        /// <summary>
        /// Counts the task and file results whose level is exactly ERROR. WARNING and CRITICAL
        /// results do not add to it. It is never reset inside InstallLocalization, so the count
        /// covers every call made on this instance.
        /// </summary>
        int ERRORS = 0;

        /// <summary>
        /// Resolved from Ioc.Default when the instance is created, so an ILogService must already
        /// be registered or construction throws. ReadInstallInstructions is its only user here.
        /// </summary>
        public ILogService? LogService { get; set; } = Ioc.Default.GetRequiredService<ILogService>();
        bool BACKUP = true;
        string _ROOT_FOLDER = "";

        public PluginUnInstaller(string ROOT_FOLDER)
        {
            // Becomes the base that ExecuteCommand and ProcessFile pass to Path.Combine for
            // relative paths.
            _ROOT_FOLDER = ROOT_FOLDER;
        }

        /// <summary>
        /// Returns the readme text to show after installing, or an empty string. It is empty when
        /// the instructions cannot be read (in which case nothing is extracted), when generals is
        /// null, or when the readme is switched off. The installType argument chooses how the whole
        /// archive is handled; ProcessFile separately honours each file's own installType.
        /// </summary>
        public async Task<string> InstallLocalization(string zipFilename, InstallType installType, string game_root, IProgress<(LogLevel loglevel, int progress, string message)> InstalationProgress, CancellationToken cancellationToken = default)
        {
            // This returns null when the archive is missing, has no instructions entry, cannot be
            // parsed, or contains a JSON null literal.
            var install_instructions = ReadInstallInstructions(zipFilename);

            if (install_instructions == null)
            {
                InstalationProgress.Report((LogLevel.ERROR, 10, "Nepodporovaná verze lokalizace.."));
                return string.Empty;
            }

            // preparujeme složku
            if (!Directory.Exists(Statics.download_temp_unzip_folder))
            {
                Directory.CreateDirectory(Statics.download_temp_unzip_folder);
            }
            else
            {
                // Deleting and recreating the folder keeps stale .delta or replacement files from
                // an earlier run from being picked up by ProcessFile.
                Directory.Delete(Statics.download_temp_unzip_folder, recursive: true);
                Directory.CreateDirectory(Statics.download_temp_unzip_folder);
            }

            if (installType == InstallType.insert)
            {
                InstalationProgress.Report((LogLevel.INFO, 50, "Začínám instalaci formout vložení.."));
                // Extracting in place overwrites existing game files and skips every task, hash
                // check and backup. A non-.zip name is reported through the progress callback by
                // UnzipFiles itself and does not add to ERRORS.
                UnzipFiles(zipFilename, game_root, InstalationProgress, cancellationToken);
            }
            else
            {
                // The extracted copies stay in the temp folder, where ProcessFile looks for the
                // .delta patches and replacement files by the same relative name.
                UnzipFiles(zipFilename, Statics.download_temp_unzip_folder, InstalationProgress, cancellationToken);

                InstalationProgress.Report((LogLevel.INFO, 25, $"Začínám upravovat originální soubory.."));

                InstalationProgress.Report((LogLevel.INFO, 45, $"Začínám zpracovávat ({install_instructions.pre_tasks.Count()}) Pre-Tasky."));
                // OrderBy is a stable sort, so tasks with equal priority keep their JSON order.
                // Each task is awaited before the next one starts, so a task can rely on files
                // created or moved by earlier ones.
                foreach (var task in install_instructions.pre_tasks.OrderBy(d => d.priority).ToList())
                {
                    var r = await ExecuteCommand(task);
                    // Only the ERROR level counts. A task that returns WARNING, such as creating a
                    // folder that already exists, leaves the error count unchanged.
                    ERRORS += r.Item1 == LogLevel.ERROR ? 1 : 0;
                    // Every individual result is reported with progress 50, whatever stage header
                    // came before it.
                    InstalationProgress.Report((r.Item1, 50, r.Item2));
                }

                InstalationProgress.Report((LogLevel.INFO, 47, $"Začínám zpracovávat ({install_instructions.modd_files.Count()}) Souborů."));
                // Files are processed one by one in priority order. ProcessFile turns its own
                // exceptions into ERROR results, so one failing file does not stop the others.
                foreach (var file in install_instructions.modd_files.OrderBy(s => s.priority).ToList())
                {
                    var r = await ProcessFile(file);
                    ERRORS += r.Item1 == LogLevel.ERROR ? 1 : 0;
                    InstalationProgress.Report((r.Item1, 50, r.Item2));
                }

                InstalationProgress.Report((LogLevel.INFO, 48, $"Začínám zpracovávat ({install_instructions.post_tasks.Count()}) Post-Tasky."));
                // Post-tasks run only after every file has been processed. This lets them move,
                // delete or run files that the patching step produced.
                foreach (var task in install_instructions.post_tasks.OrderBy(d => d.priority).ToList())
                {
                    var r = await ExecuteCommand(task);
                    ERRORS += r.Item1 == LogLevel.ERROR ? 1 : 0;
                    InstalationProgress.Report((r.Item1, 50, r.Item2));
                }
            }

            // For example, ERRORS = 2 gives a WARNING-level message quoting 2 errors. ERRORS = 0
            // gives the INFO success text.
            var final_text_errors = ERRORS > 0 ? $"Instalace byla dokončena s {ERRORS} chybami. Lokalizace nemusí fungovat správně.\nPřekontroluj si že instaluje opravdu na originální hru a bez modů." : "Instalace byla dokončena bez chyb.";
            var final_level_errors = ERRORS > 0 ? LogLevel.WARNING : LogLevel.INFO;

            InstalationProgress.Report((final_level_errors, 100, final_text_errors));

            if (install_instructions.generals == null)
                return string.Empty;

            // Any value other than false for show_readme_after_install returns the result of
            // ReadComment, which may itself be empty.
            return install_instructions.generals.show_readme_after_install == false ? string.Empty : ReadComment(zipFilename);
        }

        /// <summary>
        /// Spustí Command (Input a Output Operaci pro změnu formátu lokalizace)
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private async Task<(LogLevel ll, string message)> ExecuteCommand(Modd_Task task)
        {
            // For example, root "C:\Game" and source "./data/a.pak" give "C:\Game\./data/a.pak".
            // The two checks below replace this with the raw task value whenever it does not start
            // with "./".
            var source = Path.Combine(_ROOT_FOLDER, task.source);
            var target = Path.Combine(_ROOT_FOLDER, task.target);

            if (!task.source.StartsWith("./"))
            {
                source = task.source;
            }

            if (!task.target.StartsWith("./"))
            {
                target = task.target;
            }

            // A value containing both braces is resolved through Statics.GetSpecialFolderPath
            // instead. This overrides both earlier choices.
            if (task.source.Contains("{") && task.source.Contains("}"))
            {
                source = Statics.NormalizePath(Statics.GetSpecialFolderPath(task.source));
            }

            if (task.target.Contains("{") && task.target.Contains("}"))
            {
                target = Statics.NormalizePath(Statics.GetSpecialFolderPath(task.target));
            }

            // In the write_binary cases, task.target holds a byte offset rather than a path, and
            // the raw string is parsed, not the resolved one. Parsing of target and extra, and
            // WriteBinary itself, sit outside any try block here, so malformed values throw out of
            // InstallLocalization.
            switch (task.command)
            {
                case TaskType.run_file:
                    // RunFile reads the path from the task object, so the resolved path is written
                    // back into the task. The task's target is passed unchanged as the argument
                    // string.
                    task.source = source;
                    return RunFile(task);
                case TaskType.write_binary_bytes:
                    // Extra is read as hexadecimal, so "0A0B" becomes the two bytes 0x0A and 0x0B.
                    // An odd number of digits or a non-hex character throws FormatException.
                    var data_bytes = Convert.FromHexString(task.extra);
                    return WriteBinary(source, task, int.Parse(task.target), data_bytes);
                case TaskType.write_binary_int16:
                    // The numeric cases parse extra as a decimal value of the exact width. For
                    // example, "40000" overflows short and throws OverflowException.
                    var data_int16 = short.Parse(task.extra);
                    return WriteBinary(source, task, int.Parse(task.target), data_int16);
                case TaskType.write_binary_int32:
                    var data_int32 = int.Parse(task.extra);
                    return WriteBinary(source, task, int.Parse(task.target), data_int32);
                case TaskType.write_binary_int64:
                    var data_int64 = long.Parse(task.extra);
                    return WriteBinary(source, task, int.Parse(task.target), data_int64);
                case TaskType.write_binary_uint16:
                    var data_uint16 = ushort.Parse(task.extra);
                    return WriteBinary(source, task, int.Parse(task.target), data_uint16);
                case TaskType.write_binary_uint32:
                    var data_uint32 = uint.Parse(task.extra);
                    return WriteBinary(source, task, int.Parse(task.target), data_uint32);
                case TaskType.write_binary_uint64:
                    var data_uint64 = ulong.Parse(task.extra);
                    return WriteBinary(source, task, int.Parse(task.target), data_uint64);
                case TaskType.write_binary_string:
                    // String values are passed through as written. WriteString and
                    // WriteUnicodeString on the binary writer decide how they are encoded.
                    var data_string = task.extra;
                    return WriteBinary(source, task, int.Parse(task.target), data_string);
                case TaskType.write_binary_wstring:
                    var data_wstring = task.extra;
                    return WriteBinary(source, task, int.Parse(task.target), data_wstring);
                case TaskType.decopress_file_zip:
                    // A throwaway Progress instance means the nested extraction reports nothing.
                    // The only failure turned into a result here is a non-.zip extension; any
                    // other exception from the extraction propagates.
                    if (!UnzipFiles(source, target, new Progress<(LogLevel, int, string)>())) { return (LogLevel.ERROR, $"({task.priority}:{TaskType.decopress_file_zip.ToString().ToUpper()}) Soubor {task.source} nemá koncovku .zip a nemůže být rozbalen."); }
                    return (LogLevel.INFO, $"({task.priority}:{TaskType.decopress_file_zip.ToString().ToUpper()}) Soubor {task.source} byl rozbalena do {task.target}.");
                case TaskType.move_file:
                    try
                    {
                        if (File.Exists(source))
                        {
                            // With overwrite enabled, an existing file at the target is replaced.
                            File.Move(source, target, overwrite: true);
                            return (LogLevel.INFO, $"({task.priority}:{TaskType.move_file.ToString().ToUpper()}) Soubor {task.source} byl přesunut na {task.target}.");
                        }
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.move_file.ToString().ToUpper()}) Soubor {task.source} neexistuje a nemůže být přesunut na {task.target}.");

                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.move_file.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})");
                    }
                case TaskType.move_folder:
                    try
                    {
                        if (Directory.Exists(source))
                        {
                            // Directory.Move throws when the target already exists; that exception
                            // is caught below and becomes an ERROR result.
                            Directory.Move(source, target);
                            return (LogLevel.INFO, $"({task.priority}:{TaskType.move_folder.ToString().ToUpper()}) Adresář {task.source} byl přesunut na {task.target}.");
                        }
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.move_folder.ToString().ToUpper()}) Adresář {task.source} neexistuje a nemůže být přesunut na {task.target}.");
                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.move_folder.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})");
                    }
                case TaskType.delete_folder:
                    try
                    {
                        if (Directory.Exists(source))
                        {
                            // The folder is deleted recursively with all its contents. A missing
                            // folder is an ERROR here, while a missing file under delete_file is
                            // only a WARNING.
                            Directory.Delete(source, recursive: true);
                            return (LogLevel.INFO, $"({task.priority}:{TaskType.copy_folder.ToString().ToUpper()}) Adresář {task.source} byl smazán.");
                        }
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.copy_folder.ToString().ToUpper()}) Adresář {task.source} neexistuje a nemůže být smazán.");
                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.move_folder.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})");
                    }
                case TaskType.copy_folder:
                    try
                    {
                        if (Directory.Exists(source))
                        {
                            Statics.CopyDirectory(source, target, true);
                            return (LogLevel.INFO, $"({task.priority}:{TaskType.copy_folder.ToString().ToUpper()}) Adresář {task.source} byl přesunut na {task.target}.");
                        }
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.copy_folder.ToString().ToUpper()}) Adresář {task.source} neexistuje a nemůže být přesunut na {task.target}.");
                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.move_folder.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})");
                    }
                case TaskType.copy_file:
                    try
                    {
                        if (File.Exists(source))
                        {
                            // With overwrite enabled, an existing target file is replaced. The
                            // source stays where it is.
                            File.Copy(source, target, overwrite: true);
                            return (LogLevel.INFO, $"({task.priority}:{TaskType.copy_file.ToString().ToUpper()}) Soubor {task.source} byl překopírován na {task.target}.");
                        }
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.copy_file.ToString().ToUpper()}) Soubor {task.source} neexistuje a nemůže být zkopírován na {task.target}.");

                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.copy_file.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})");
                    }
                case TaskType.new_file:
                    try
                    {
                        if (!File.Exists(source))
                        {
                            // The returned writer is disposed at once so no handle stays open on
                            // the new empty file. The parent folder must already exist, otherwise
                            // the exception is caught below.
                            File.CreateText(source).Dispose();

                            return (LogLevel.INFO, $"({task.priority}:{TaskType.new_file.ToString().ToUpper()}) Soubor {task.source} byl vytvořen.");
                        }
                        // A file that already exists yields a WARNING, which does not add to
                        // ERRORS.
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.new_file.ToString().ToUpper()}) Soubor {task.source} už existuje.");

                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.new_file.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})");
                    }
                case TaskType.new_folder:
                    try
                    {
                        if (!Directory.Exists(source))
                        {
                            // CreateDirectory also creates any missing parent folders.
                            Directory.CreateDirectory(source);
                            return (LogLevel.INFO, $"({task.priority}:{TaskType.new_folder.ToString().ToUpper()}) Složka {task.source} byla vytvořena.");
                        }
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.new_folder.ToString().ToUpper()}) Složka {task.source} už existuje.");
                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.new_folder.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})");
                    }
                case TaskType.delete_file:
                    try
                    {
                        if (File.Exists(source))
                        {
                            // A missing file yields only a WARNING, so a delete of something
                            // already gone does not count as an error.
                            File.Delete(source);
                            return (LogLevel.INFO, $"({task.priority}:{TaskType.delete_file.ToString().ToUpper()}) Soubor {task.source} byl smazán.");
                        }
                        return (LogLevel.WARNING, $"({task.priority}:{TaskType.delete_file.ToString().ToUpper()}) Soubor {task.source} neexistuje.");
                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.delete_file.ToString().ToUpper()}) {task.source}|{task.target} {ex.Message})");
                    }
                case TaskType.wait_task:
                    try
                    {
                        // Extra is a number of seconds, so "3" waits 3000 ms. A non-numeric or
                        // negative value throws here and is caught as an ERROR.
                        await Task.Delay(int.Parse(task.extra) * 1000);
                        return (LogLevel.INFO, $"({task.priority}:{TaskType.wait_task.ToString().ToUpper()}) Čekám {task.extra}s na další příkaz.");
                    }
                    catch (Exception ex)
                    {
                        return (LogLevel.ERROR, $"({task.priority}:{TaskType.wait_task.ToString().ToUpper()}) {ex.Message})");
                    }
                // Breaking out of the switch falls through to the final "not supported" ERROR, so
                // this command adds to ERRORS.
                case TaskType.wait_user_input: break;
                case TaskType.unknown:
                    {
                        return (LogLevel.ERROR, $"Tento Command označen jako priorita {task.priority} není podporován.");
                    }
                default: break;
            }

            return (LogLevel.ERROR, $"Tento Command ({task.priority}:{task.command.ToString()}) není podporován.");
        }

        /// <summary>
        /// The boxed value is cast back to the type that matches the command, so the value type
        /// must agree with what ExecuteCommand parsed for that command. Little-endian order is
        /// requested, so an int32 of 1 is intended to land as bytes 01 00 00 00 at the offset.
        /// </summary>
        private (LogLevel, string) WriteBinary(string file_source, Modd_Task task, int offset, dynamic value)
        {
            var bw = new Helper.BinaryHandler.Writer(file_source, Helper.BinaryHandler.Endian.Little, 0);

            // The offset comes from the task's target field, so the write starts at that absolute
            // byte position in the file.
            bw.Seek(offset);

            if (task.command == TaskType.write_binary_bytes)
            {
                bw.Write((byte[])value);
            }
            else if (task.command == TaskType.write_binary_int16)
            {
                bw.WriteInt16((short)value);
            }
            else if (task.command == TaskType.write_binary_int32)
            {
                bw.WriteInt32((int)value);
            }
            else if (task.command == TaskType.write_binary_int64)
            {
                bw.WriteInt64((long)value);
            }
            else if (task.command == TaskType.write_binary_uint16)
            {
                bw.WriteUInt16((UInt16)value);
            }
            else if (task.command == TaskType.write_binary_uint32)
            {
                bw.WriteUInt32((UInt32)value);
            }
            else if (task.command == TaskType.write_binary_uint64)
            {
                bw.WriteUInt64((UInt64)value);
            }
            else if (task.command == TaskType.write_binary_string)
            {
                bw.WriteString((string)value);
            }
            else if (task.command == TaskType.write_binary_wstring)
            {
                bw.WriteUnicodeString((string)value);
            }

            // The writer is closed only on this path; an exception from Seek or a write propagates
            // to the caller before this point.
            bw.Close();

            return (LogLevel.INFO, string.Format("({0}:{1}) Do Soubor {2} bylo zapsáno {3}.", task.priority, task.command.ToString().ToUpper(), file_source, value));
        }

        /// <summary>
        /// Odzálohuje (prejmenuje) original file jako Filename.ext.ORIG (pokud vubec existuje, pokud soubor existuje vrací error)
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private async Task<(LogLevel LogLevel, string Message, string NewFilename)> MakeBackupOriginalFile(string filename)
        {
            var name = Path.GetFileName(filename);
            // For example, "data.pak" is backed up as "data.pak.ORIG" in the same folder.
            var file_backups = filename + ".ORIG";

            // An existing backup blocks the operation, so the backup taken from the untouched
            // original is never overwritten. ProcessFile's MD5 check normally catches an already
            // patched file before this point.
            if (File.Exists(file_backups))
            {
                return (LogLevel.ERROR, "Soubor " + file_backups + " už existuje, nemůže být zálohován.", string.Empty);
            }

            // Pokud origin soubor obsahuje extraFilename.mod.ext zálohujeme
            if (File.Exists(filename))
            {
                // The original is moved rather than copied. Its path stays empty until the patcher
                // writes the new file there.
                File.Move(filename, file_backups, overwrite: true);
                return (LogLevel.INFO, "Soubor " + name + " byl zálohován.", file_backups);
            }

            // A missing original ends as an ERROR with an empty backup name. ProcessFile checks
            // existence first, so this is a fallback.
            return (LogLevel.ERROR, "N/A", "");
        }

        /// <summary>
        /// Zpracuje jednotlivý soubor pro DELTA: používá MD5 pro kontrolu originálního souboru, CLONNE/CREATE pro transformaci do menených verzi (pokud v JSONu), POTAM COPY/BACKUP se soubordem
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private async Task<(LogLevel, string)> ProcessFile(Modd_Files file)
        {
            // Any exception in the branches below is reported as an ERROR result rather than
            // thrown, so InstallLocalization keeps going with the next file.
            try
            {
                // The file name in the instructions is relative to the root folder, and may
                // include subfolders.
                var file_path_original = Path.Combine(_ROOT_FOLDER, file.name);

                // 1) index, kde je správná delta v BASE DATA (rozbaleno)
                var file_patch_delta = string.Empty;

                // Pokud chci provést soubor delta, existuje v unzipped folder composer delta files
                if (file.installType == Enums.InstallType.merge)
                {
                    // A missing file stops with an ERROR unless it is marked optional, in which
                    // case it is skipped with a WARNING. Path.Exists is also true for a directory
                    // of that name.
                    if (!Path.Exists(file_path_original) && !file.optional)
                    {
                        return (LogLevel.ERROR, "Soubor " + file_path_original + " neexistuje a nemůže být ignorován.");
                    }
                    if (!Path.Exists(file_path_original))
                    {
                        return (LogLevel.WARNING, "Soubor " + file_path_original + " neexistuje, ale je volitelný, přeskakuji jej.");
                    }

                    // For example, "data/a.pak" expects its patch at "data/a.pak.delta" inside the
                    // temp unzip folder.
                    file_patch_delta = Path.Combine(Statics.download_temp_unzip_folder, file.name + ".delta");

                    var md5_original = await Statics.GetMD5HashFromFileAsync(file_path_original);

                    // Hashes are compared case-insensitively by upper-casing both sides. A match
                    // with the original hash proceeds to patching. A match with the modded hash
                    // skips the file with a WARNING. Any other hash stops with an ERROR.
                    if (md5_original.ToUpper() != file.originalMD5.ToUpper())
                    {
                        if (md5_original.ToUpper() == file.modedMD5.ToUpper())
                        {
                            return (LogLevel.WARNING, "Soubor " + file.name + " se zdá být už počeštěn, přeskakuji jej.");
                        }
                        else
                        {
                            return (LogLevel.ERROR, $"Soubor {file.name} neodpovídá originálnímu souboru\n a očekává ({file.originalMD5.ToUpper()}), ale dostal ({md5_original.ToUpper()}).\n Soubor nemůže být počeštěn.");
                        }
                    }

                    // SEM BACKUP

                    var r_backup = await MakeBackupOriginalFile(file_path_original);

                    // If the backup fails, nothing has been moved, so the original file is left
                    // untouched.
                    if (r_backup.LogLevel == LogLevel.ERROR)
                    {
                        return (LogLevel.ERROR, r_backup.Message);
                    }

                    var patcher = new FilePatcher();

                    // The patcher reads the backup as its base, applies the delta, and writes the
                    // result back to the original path.
                    var operation_result = await patcher.ApplyPatchAsync(r_backup.NewFilename, file_patch_delta, file_path_original);

                    if (operation_result.Item1 == true)
                    {
                        return (LogLevel.INFO, operation_result.Item2);
                    }
                    else
                    {
                        // When the patch fails, the backup is moved back over whatever was
                        // written, leaving the game file as it was before and removing the .ORIG
                        // copy.
                        File.Move(r_backup.NewFilename, file_path_original, overwrite: true);
                        return (LogLevel.ERROR, operation_result.Item2);
                    }
                }
                else if (file.installType == InstallType.insert)
                {
                    // In insert mode the extracted file with the same relative name serves as the
                    // new content, with no .delta suffix.
                    file_patch_delta = Path.Combine(Statics.download_temp_unzip_folder, file.name);

                    if (File.Exists(file_path_original))
                    {
                        var md5_original = await Statics.GetMD5HashFromFileAsync(file_path_original);

                        // Only the modded hash is checked here. A file that differs from it is
                        // overwritten without a backup and reported as a WARNING.
                        if (md5_original.ToUpper() == file.modedMD5.ToUpper())
                        {
                            return (LogLevel.WARNING, "Soubor " + file.name + " už existuje a zdá se být už počeštěn, přeskakuju jej.");
                        }

                        File.Copy(file_patch_delta, file_path_original, overwrite: true);

                        return (LogLevel.WARNING, "Soubor " + file.name + " už existuje, ale byl úspěšně přepsán.");
                    }
                    else
                    {
                        // File.Copy does not create missing folders, so a missing parent folder
                        // throws and ends up in the catch below.
                        File.Copy(file_patch_delta, file_path_original, overwrite: true);

                        return (LogLevel.INFO, "Soubor " + file.name + " byl úspěšně instalován.");
                    }
                }
                else if (file.installType == InstallType.replace)
                {
                    // Replace mode overwrites unconditionally, with no hash check and no backup.
                    file_patch_delta = Path.Combine(Statics.download_temp_unzip_folder, file.name);

                    File.Copy(file_patch_delta, file_path_original, overwrite: true);

                    return (LogLevel.INFO, "Soubor " + file.name + " byl úspěšně nahrazen.");
                }
                else if (file.installType == InstallType.unknown)
                {
                    return (LogLevel.ERROR, "Tento typ instalace, či modifikace us " + file.name + " není podporován.");
                }

                // Reached for any other enum value. CRITICAL does not add to ERRORS.
                return (LogLevel.CRITICAL, "Něco se stalo a soubor nemůže být zprocesován! Neznámý typ installace!");
            }
            catch (Exception ex)
            {
                return (LogLevel.ERROR, $"Něco se stalo: {ex.Message}");
            }
        }
        private (LogLevel, string) RunFile(Modd_Task task)
        {
            // On every platform the program is started and not waited for, so an INFO result only
            // means the start call returned.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (Process process = new Process())
                {
                    // Shell execution lets the source be a document opened by its associated
                    // program, with task.target as the argument string.
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.FileName = task.source;
                    process.StartInfo.Arguments = task.target;
                    process.Start();
                    return (LogLevel.INFO, "Running: " + task.source);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Process.Start can return null here; the null-conditional dispose releases only
                // the Process object, not the running program.
                Process.Start(new ProcessStartInfo(task.source, task.target) { UseShellExecute = true })?.Dispose();
                return (LogLevel.INFO, "Running: " + task.source);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // On macOS the file goes to "open" on its own, so the arguments in task.target are
                // not passed.
                Process.Start("open", task.source);
                return (LogLevel.INFO, "Running: " + task.source);
            }
            else
            {
                return (LogLevel.ERROR, "Neznámá platforma, soubor " + task.source + " nemúže být puštěn.");
            }
        }

        /// <summary>
        /// Precte komentáře ze zipu, které obazují update\nfo lokalizace
        /// </summary>
        /// <param name="archiveFile"></param>
        /// <returns></returns>
        private string ReadComment(string archiveFile)
        {
            // A failure to open or read the archive returns an empty string rather than throwing.
            try
            {
                using (var archive = ZipFile.OpenRead(archiveFile))
                {
                    // The archive-level zip comment takes precedence. A ReadME.html entry is read
                    // only when that comment is empty.
                    if (!string.IsNullOrEmpty(archive?.Comment))
                    {
                        return archive?.Comment;
                    }
                    else
                    {
                        foreach (var entry in archive.Entries)
                        {
                            // FullName is compared in full, so only a ReadME.html at the archive
                            // root is found; the name is matched case-insensitively.
                            if (entry.FullName.Equals("ReadME.html", StringComparison.OrdinalIgnoreCase))
                            {
                                using (var stream = new StreamReader(entry.Open()))
                                {
                                    return stream.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Empty;
        }
        private InstallStruct? ReadInstallInstructions(string archiveFile)
        {
            try
            {
                // A missing archive is logged rather than thrown, and the method then returns
                // null.
                if (File.Exists(archiveFile))
                {
                    using (var archive = ZipFile.OpenRead(archiveFile))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            // Only a root-level entry matches, case-insensitively, and the first
                            // match is used. Default JsonSerializer options are case-sensitive, so
                            // JSON property names must match the model exactly, for example
                            // pre_tasks.
                            if (entry.FullName.Equals("INSTALL_INSTRUCTIONS.json", StringComparison.OrdinalIgnoreCase))
                            {
                                using (var stream = new StreamReader(entry.Open()))
                                {
                                    string json = stream.ReadToEnd();

                                    return JsonSerializer.Deserialize<InstallStruct>(json);
                                }
                            }
                        }
                    }
                }
                else
                {
                    LogModel loge = new LogModel()
                    {
                        LogLevelMsg = LogLevel.ERROR.ToString(),
                        LogLevel = LogLevel.ERROR,
                        ProjectName = "Manager",
                        Message = "Soubor nenalezen. Neaní v názvu dvojtečka?? File: " + archiveFile
                    };

                    LogService.LogManager(loge);

                }
            }
            catch (Exception ex)
            {
                // Corrupt archives and invalid JSON both end here. They are logged and return
                // null, which InstallLocalization reports as an unsupported version.
                LogModel loge = new LogModel()
                {
                    LogLevelMsg = LogLevel.ERROR.ToString(),
                    LogLevel = LogLevel.ERROR,
                    ProjectName = "Manager",
                    Message = ex.Message
                };

                LogService.LogManager(loge);
            }

            return null;
        }
        private bool UnzipFiles(string archiveFile, string extractPath, IProgress<(LogLevel, int, string)> InstalationProgress, CancellationToken cancellationToken = default)
        {
            // The comparison is ordinal, so "pack.ZIP" is rejected because its extension is
            // ".ZIP".
            if (Path.GetExtension(archiveFile) != ".zip")
            {
                InstalationProgress.Report((LogLevel.ERROR, 20, "Stahnutý soubor nemá správnou koncovku! Jiný typ není podporován."));
                return false;
            }

            InstalationProgress.Report((LogLevel.INFO, 20, "Začínám rozbalovaní archivu."));

            using (var archive = ZipFile.OpenRead(archiveFile))
            {
                // Get the total size of the ZIP file
                long totalSize = 0;
                // Sums the uncompressed length of every entry.
                foreach (var entry in archive.Entries)
                {
                    totalSize += entry.Length;
                }

                long extractedSize = 0;

                // An empty extractPath falls back to the current directory. A single trailing
                // separator is then enforced, so that root "C:\Game\" cannot prefix-match a
                // sibling such as "C:\Game2\x".
                var extractRoot = Path.GetFullPath(string.IsNullOrEmpty(extractPath) ? Directory.GetCurrentDirectory() : extractPath);
                extractRoot = Path.TrimEndingDirectorySeparator(extractRoot) + Path.DirectorySeparatorChar;

                foreach (var entry in archive.Entries)
                {
                    // Cancelling throws OperationCanceledException between entries and leaves
                    // already extracted files in place.
                    cancellationToken.ThrowIfCancellationRequested();
                    var destinationPath = Path.GetFullPath(Path.Combine(extractRoot, entry.FullName));

                    // An entry whose resolved path leaves the root, such as "../x.dll", is skipped
                    // with an error report. That report does not add to ERRORS.
                    if (!destinationPath.StartsWith(extractRoot, StringComparison.Ordinal))
                    {
                        InstalationProgress.Report((LogLevel.ERROR, 20, "Položka archivu " + entry.FullName + " směřuje mimo cílovou složku a nebyla rozbalena."));
                        continue;
                    }

                    // Zip entries whose names end in "/" are directory records and carry no data.
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }
                    else
                    {
                        // Parent folders are created first because an entry's folder may have no
                        // directory record of its own.
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

                        using (var entryStream = entry.Open())
                        using (var fileStream = File.Create(destinationPath))
                        {
                            var buffer = new byte[4096];
                            int bytesRead;

                            // Data is copied in 4 KB chunks until Read returns 0, which marks the
                            // end of the entry.
                            while ((bytesRead = entryStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileStream.Write(buffer, 0, bytesRead);
                                extractedSize += bytesRead;

                                double progress = (double)extractedSize / totalSize;
                            }
                        }
                    }
                }
            }

            // Completion is reported as 100 even when InstallLocalization later reports lower
            // values for its task stages.
            InstalationProgress.Report((LogLevel.INFO, 100, "Rozbalovaní kompletní."));
            return true;
        }
    }
}
