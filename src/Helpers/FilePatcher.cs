/*
 * Applies binary delta patches by running an xdelta3 executable unpacked from embedded resources.
 * The constructor writes the binary for the current operating system, marks it executable on Linux
 * and macOS, and stores its path in patcherPath. ApplyPatchAsync must run after that, because it
 * launches whatever patcherPath holds. It builds a hidden process with redirected output, and
 * RunProcessAsync turns the process exit into an awaitable exit code while echoing output to the
 * console. Two handlers watch the same output lines and record the last message, a progress value
 * and a success flag on the instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace IxlaTo.Helpers
{
    public class FilePatcher
    {
        private double _Progress;
        /// <summary>
        /// Stays empty until the constructor runs PrepareFilesForPatching; on a platform other than
        /// Windows, Linux or macOS it is never set.
        /// </summary>
        private string patcherPath = "";
        private string _Message = "";
        /// <summary>
        /// Starts true and only the two output handlers change it, and only to false, so once any
        /// line reports an error it stays false for the life of the instance.
        /// </summary>
        private bool _Success = true;
        public FilePatcher()
        {
            PrepareFilesForPatching();
        }


        /// <summary>
        /// Turns a configured but not yet started process into a task that completes with its exit
        /// code. Exited is raised only if EnableRaisingEvents was set beforehand, as
        /// ApplyPatchAsync does; without it the returned task never completes. Stdout lines are
        /// echoed to the console, and stderr lines are echoed with an ERR: prefix.
        /// </summary>
        public static Task<int> RunProcessAsync(Process process)
        {
            var tcs = new TaskCompletionSource<int>();

            // Subscribed before Start so that an exit happening right after launch still reaches
            // the handler.
            process.Exited += (d, e) =>
            {
                tcs.SetResult(process.ExitCode);
            };

            process.OutputDataReceived += (s, ea) => Console.WriteLine(ea.Data);
            process.ErrorDataReceived += (s, ea) => Console.WriteLine("ERR: " + ea.Data);

            if (!process.Start())
            {
                throw new InvalidOperationException("Could not start process: " + process);
            }

            // Asynchronous line reading requires RedirectStandardOutput and RedirectStandardError
            // on the start info; without them these calls throw.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            return tcs.Task;
        }
        /// <summary>
        /// Writes the platform's embedded patch binary only when the file is not already there, so
        /// later runs reuse the copy on disk. Either branch ends with patcherPath pointing at that
        /// file.
        /// </summary>
        private void PrepareFilesForPatching()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (!File.Exists(Path.Combine(Statics.download_temp_folder_root, "patcher.dll")))
                {
                    File.WriteAllBytes(Path.Combine(Statics.download_temp_folder_root, "patcher.dll"), Properties.Resources.xdelta3_x86_64_win);
                    patcherPath = Path.Combine(Statics.download_temp_folder_root, "patcher.dll");
                }
                else
                {
                    patcherPath = Path.Combine(Statics.download_temp_folder_root, "patcher.dll");
                }
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                if (!File.Exists(Path.Combine(Statics.download_temp_folder_root, "patcher.lnx")))
                {
                    File.WriteAllBytes(Path.Combine(Statics.download_temp_folder_root, "patcher.lnx"), Properties.Resources.xdelta3_x64_linux);
                    patcherPath = Path.Combine(Statics.download_temp_folder_root, "patcher.lnx");
                }
                else
                {
                    patcherPath = Path.Combine(Statics.download_temp_folder_root, "patcher.lnx");
                }

                // A file written this way has no execute bit on Unix-like systems, so chmod +x runs,
                // and is waited for, before the binary can be launched. It runs on every
                // construction, even when the file already existed.
                using Process proc = Process.Start("chmod", new[] { "+x", patcherPath });
                proc.WaitForExit();
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // On macOS the binary goes under the user's application-data folder instead of
                // Statics.download_temp_folder_root.
                if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "patcher.mac")))
                {
                    File.WriteAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "patcher.mac"), Properties.Resources.xdelta3_mac);
                    patcherPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "patcher.mac");
                }
                else
                {
                    patcherPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "patcher.mac");
                }

                using Process proc = Process.Start("chmod", new[] { "+x", patcherPath });
                proc.WaitForExit();
            }

        }

        /// <summary>
        /// Runs the patcher in xdelta3 decode form: -d selects decoding, -s is followed by the
        /// source file (filename), then come the delta file (patchfile) and the output file
        /// (outfile). Status is true only when the process exits with code 0.
        /// </summary>
        public async Task<(bool Status, string Message)> ApplyPatchAsync(string filename, string patchfile, string outfile)
        {
            using (var activeCMD = new Process())
            {

                activeCMD.OutputDataReceived += new DataReceivedEventHandler(HandleCMDOutput);
                activeCMD.ErrorDataReceived += new DataReceivedEventHandler(HandleCMDError);

                activeCMD.StartInfo = new ProcessStartInfo()
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    activeCMD.StartInfo.FileName = patcherPath;
                    activeCMD.StartInfo.ArgumentList.Add("-d");
                    activeCMD.StartInfo.ArgumentList.Add("-s");
                    // A null path becomes an empty argument instead of being dropped, so the delta
                    // and output files keep their positions.
                    activeCMD.StartInfo.ArgumentList.Add(filename ?? "");
                    activeCMD.StartInfo.ArgumentList.Add(patchfile ?? "");
                    activeCMD.StartInfo.ArgumentList.Add(outfile ?? "");
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    activeCMD.StartInfo.FileName = patcherPath;
                    activeCMD.StartInfo.ArgumentList.Add("-d");
                    activeCMD.StartInfo.ArgumentList.Add("-s");
                    activeCMD.StartInfo.ArgumentList.Add(filename ?? "");
                    activeCMD.StartInfo.ArgumentList.Add(patchfile ?? "");
                    activeCMD.StartInfo.ArgumentList.Add(outfile ?? "");
                }

                // Required for the Exited event that RunProcessAsync waits on.
                activeCMD.EnableRaisingEvents = true;
                var result = await RunProcessAsync(activeCMD).ConfigureAwait(false);

                return (Status: (result == 0), Message: result == 0 ? $"Soubor {outfile} byl úspěšně modifikován." : $"Soubor {outfile} nebyl modifikován, patcher skončil s kódem {result}.");
            }
        }

        /// <summary>
        /// A null Data marks the end of the stream, and blank lines are skipped. Any other line
        /// becomes _Message, sets _Progress to 100, and clears _Success if it contains "error" or
        /// "fail" in any letter case. For example, "Checksum FAILED" clears it, but "done" does
        /// not.
        /// </summary>
        private void HandleCMDOutput(object sender, DataReceivedEventArgs e)
        {
            if (e != null && e.Data != null)
            {
                if (e.Data.Trim() != "")
                {
                    if (e.Data.ToLower().Contains("error") || e.Data.ToLower().Contains("fail"))
                    {
                        _Success = false;
                    }
                    _Progress = 100;
                    _Message = e.Data;
                }
            }
        }

        /// <summary>
        /// Treats stderr lines exactly as HandleCMDOutput treats stdout lines, so the last
        /// non-blank line from either stream ends up in _Message.
        /// </summary>
        private void HandleCMDError(object sender, DataReceivedEventArgs e)
        {
            if (e != null && e.Data != null)
            {
                if (e.Data.Trim() != "")
                {
                    if (e.Data.ToLower().Contains("error") || e.Data.ToLower().Contains("fail"))
                    {
                        _Success = false;
                    }
                    _Progress = 100;
                    _Message = e.Data;
                }
            }
        }
    }
}
