/*
 * Streams one add-on package from the plugin server into the download folder. It uses HTTP Basic
 * credentials from Statics, reports percent progress as chunks arrive and gives the saved file's path.
 */
using IxlaTo.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxlaTo.Helpers
{
    public class PluginDownloader
    {
        public async Task<string> DownloadFilesWithProgressAsync(string download_link, string fileName, IProgress<(string URL, double Percent)> progress, CancellationToken cancellationToken = default)
        {
            using HttpClient client = new();

            // Basic authentication sends username:password, encoded as ASCII and then Base64, in
            // the Authorization header of every request from this client.
            var authToken = Encoding.ASCII.GetBytes($"{Statics.plugin_download_username}:{Statics.plugin_download_password}");
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(authToken));

            if (!Directory.Exists(Statics.download_folder))
            {
                Directory.CreateDirectory(Statics.download_folder);
            }
            string url = Statics.plugin_download_url + download_link;
            string destinationPath = Path.Combine(Statics.download_folder, Statics.ReplaceInvalidFileNameChars(fileName));
            var alreadyDownloaded = File.Exists(destinationPath);

            using HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            using Stream contentStream = await response.Content.ReadAsStreamAsync();

            // Checked after the headers arrive but before the destination file is opened, so a
            // failed request leaves any existing file untouched.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("Failed to download file " + url + ": " + response.ReasonPhrase);
            }

            // ContentLength is null when the server sends no length, and progress is then never
            // reported. The download goes to a .part file beside the destination, which replaces an
            // existing file of that name only once it is complete; a broken or cancelled download
            // removes it and leaves the earlier copy as it was.
            var totalBytes = response.Content.Headers.ContentLength;
            string partPath = destinationPath + ".part";

            try
            {
                using FileStream fileStream = new(partPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

                var buffer = new byte[8192];
                long bytesRead = 0;
                int bytesInBuffer;

                while ((bytesInBuffer = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, bytesInBuffer, cancellationToken);
                    bytesRead += bytesInBuffer;
                    if (progress is not null && totalBytes.HasValue)
                    {
                        // For example, 4096 of 16384 bytes gives 25. Every chunk produces a report,
                        // and the value reaches 100 only after the last chunk.
                        var percent = ((double)bytesRead / totalBytes.Value) * 100;
                        progress.Report((url, percent));
                    }
                }
            }
            catch
            {
                File.Delete(partPath);
                throw;
            }
            File.Move(partPath, destinationPath, true);
            return destinationPath;
        }
    }
}
