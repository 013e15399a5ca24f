/*
 * Stages each prerequisite's package in the temp folder before installation. Requirements whose
 * RequiresDownload is true are processed one at a time in list order. A bundled copy already found
 * through LocalFilePath is copied; otherwise the file is fetched from
 * Settings.Default.DownloadBaseUrl plus the relative path. On success, each requirement's
 * LocalFilePath is rewritten to the temp copy that ExecuteInstall later runs. Progress carries a
 * 1-based rank and the number of requirements being downloaded, and the first failure or a
 * cancellation ends the whole run with false.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SetupHelper.InstallRequirements;
using SetupHelper.Properties;
using SetupHelper.Service.Progress;

namespace SetupHelper.Service.Download
{
    public static class DownloadService
    {
        /// <summary>
        /// One client is reused for every download rather than created per request, and its timeout
        /// is raised from the default to one hour.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromHours(1),
        };

        public static async Task<bool> DownloadAllInstallRequirementsAsync(CancellationToken cancellationToken = default, IProgress<SetupProgress> progress = null)
        {
            InstallRequirement currentInstallRequirement = null;
            try
            {
                var downloadRank = 1;

                // Materialized once, so the total used for progress stays fixed and
                // RequiresDownload, which may run a detection check, is read only once per
                // requirement.
                var requirementsToDownload = InstallerService.InstallRequirements.Where(x => x.RequiresDownload).ToList();

                foreach (var installRequirement in requirementsToDownload)
                {
                    currentInstallRequirement = installRequirement;
                    // Cancellation is checked here only between requirements; during a transfer
                    // the token is passed down to the HTTP and stream calls.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }
                    
                    var downloadProgressReporter = new SetupProgressReporter(downloadRank, requirementsToDownload.Count, progress);
                    var isSuccessful = await DownloadSingleInstallRequirementAsync(installRequirement, cancellationToken, downloadProgressReporter).ConfigureAwait(false);
                    if (!isSuccessful)
                    {
                        return false;
                    }
                    
                    downloadRank++;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions that escape the per-requirement method, such as a malformed download
                // URL, land here and are logged with the type of the requirement being processed.
                Log($"Error occurred while downloading install requirement: {currentInstallRequirement?.GetType().FullName}. Exception: {ex}.");
                return false;
            }
        }

        private static async Task<bool> DownloadSingleInstallRequirementAsync(InstallRequirement installRequirement, CancellationToken cancellationToken, SetupProgressReporter downloadProgressReporter)
        {
            downloadProgressReporter.ReportProgress(0);
            // Path.GetFileName returns null only for a null path, so this catches a requirement
            // without a RelativeFilePath.
            if (installRequirement.FileName == null)
            {
                Log($"{nameof(installRequirement.RelativeFilePath)} exists but {nameof(installRequirement.FileName)} is null. {nameof(installRequirement.RelativeFilePath)} is '{installRequirement.RelativeFilePath}'");
                return false;
            }

            var destination = Path.Combine(Path.GetTempPath(), installRequirement.FileName);

            // A bundled copy skips the network: it is copied into the temp folder with progress
            // reported as 0, 30 and 100, and LocalFilePath is then redirected to the copy.
            if (!string.IsNullOrEmpty(installRequirement.LocalFilePath))
            {
                try
                {
                    downloadProgressReporter.ReportProgress(30);
                    // When LocalFilePath already points at the temp destination, compared ignoring
                    // case, the file is not copied onto itself.
                    if (!string.Equals(installRequirement.LocalFilePath, destination, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(installRequirement.LocalFilePath, destination, true);
                        Log($"Successfully copied {installRequirement.LocalFilePath} to {destination}.");
                    }
                    else
                    {
                        Log($"{destination} already exists, no need to copy.");
                    }

                    installRequirement.LocalFilePath = destination;
                    downloadProgressReporter.ReportProgress(100);
                    return true;
                }
                catch (Exception ex)
                {
                    // Any partly written copy is removed before failure is reported.
                    TryDeleteFile(destination);
                    Log($"Error occurred while copying {installRequirement.LocalFilePath} to {destination}. Exception:{ex}.");
                    return false;
                }
            }

            // Built outside the try, so a URL that fails to parse throws to the caller instead of
            // returning false here.
            var downloadUrl = GetDownloadUrl(installRequirement);
            try
            {
                await DownloadAsync(downloadUrl, destination, cancellationToken, downloadProgressReporter).ConfigureAwait(false);
                // Cancellation during the transfer normally shows up as an exception handled
                // below; this check catches a request that arrives after the last chunk, and the
                // finished file is still deleted.
                if (cancellationToken.IsCancellationRequested)
                {
                    TryDeleteFile(destination);
                    Log($"URL [{downloadUrl}] download was cancelled.");
                    return false;
                }
                Log($"URL [{downloadUrl}] download completed.");
                // Only a completed download updates LocalFilePath; on any failure it keeps its
                // previous value.
                installRequirement.LocalFilePath = destination;
                return true;
            }
            catch (Exception e)
            {
                TryDeleteFile(destination);
                Log($"Error occurred while downloading URL [{downloadUrl}]. Exception: {e}.");
                return false;
            }
        }

        /// <summary>
        /// Streams the response body to destination, overwriting any existing file through
        /// FileMode.Create.
        /// </summary>
        private static async Task DownloadAsync(Uri requestUri, string destination, CancellationToken cancellationToken, SetupProgressReporter downloadProgressReporter)
        {
            // ResponseHeadersRead returns once the headers arrive, so the body can be streamed in
            // chunks with progress instead of being buffered in memory first.
            using (var response = await _httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                // A non-success status throws HttpRequestException before the destination file is
                // opened.
                response.EnsureSuccessStatusCode();

                var contentLength = response.Content.Headers.ContentLength;
                using (var downloadStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var destinationStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Without a Content-Length no percentage can be computed, so the body is
                    // copied in one call and progress jumps straight to 100.
                    if (!contentLength.HasValue)
                    {
                        await downloadStream.CopyToAsync(destinationStream, 81920, cancellationToken);
                        downloadProgressReporter.ReportProgress(100);
                        return;
                    }

                    var totalBytesRead = 0L;
                    var buffer = new byte[81920];
                    int bytesRead;
                    while ((bytesRead = await downloadStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
                    {
                        await destinationStream.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                        totalBytesRead += bytesRead;
                        // Example: with a 1,000,000-byte body and a first chunk of 81,920 bytes,
                        // this gives 8.192, truncated to 8; the final chunk brings it to 100.
                        var progressPercentage = (int)((float)totalBytesRead / contentLength.Value * 100f);
                        downloadProgressReporter.ReportProgress(progressPercentage);
                    }
                    
                    downloadProgressReporter.ReportProgress(100);
                }
            }
        }
        
        private static Uri GetDownloadUrl(InstallRequirement installRequirement)
        {
            // Joins the configured base URL and RelativeFilePath with one slash; the result must
            // be an absolute URI, or the Uri constructor throws.
            var downloadUrlString = Settings.Default.DownloadBaseUrl + "/" + installRequirement.RelativeFilePath;
            Log("GetDownloadUrl returning=>" + downloadUrlString);
            return new Uri(downloadUrlString);
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so this simply returns when nothing was
        /// written; other failures are only logged.
        /// </summary>
        private static void TryDeleteFile(string destination)
        {
            try
            {
                File.Delete(destination);
            }
            catch (Exception ex)
            {
                Log($"Failed to delete {destination}. Exception: {ex}");
            }
        }

        private static void Log(object message)
        {
            Logger.Log(typeof(DownloadService).FullName, message);
        }
    }
}
