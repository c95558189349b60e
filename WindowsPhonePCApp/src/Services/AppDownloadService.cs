/*
 * Downloads an app package over HTTP into a temporary file beside its target in the app folder,
 * then moves it into place. A partial temporary file left by an earlier run is resumed with a
 * Range request. After each block the task's ReceivedBytes and Progress are updated, so observers
 * see progress from 0 to 80. When Status reads Pausing after a block, the method returns and keeps
 * the partial file. Any exception is logged and sets ErrorMessage and DownloadFailed under the
 * task's write lock.
 */
using System;
using System.IO;
using System.Net;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    /// <summary>
    /// Downloads app packages from the store into the app folder, resuming where a paused download stopped.
    /// </summary>
    public class AppDownloadService : IAppDownloadService
    {
        /// <summary>
        /// app.xap is downloaded as app.xap.download.
        /// </summary>
        private const string TempFileExtension = ".download";
        private readonly IAppStoreService appStoreService;
        private readonly ISettingService settingService;
        private readonly ILogService logService;

        public AppDownloadService(IAppStoreService appStoreService, ISettingService settingService, ILogService logService)
        {
            Argument.Check(() => appStoreService).IsNotNull();
            Argument.Check(() => settingService).IsNotNull();
            Argument.Check(() => logService).IsNotNull();

            this.appStoreService = appStoreService;
            this.settingService = settingService;
            this.logService = logService;
        }

        /// <summary>
        /// The file a package is downloaded into before it is complete.
        /// </summary>
        public static string GetTempDownloadFile(string filePath)
        {
            return filePath + TempFileExtension;
        }

        public static ulong GetFileContentLength(string filePath)
        {
            return (ulong)new FileInfo(filePath).Length;
        }

        /// <summary>
        /// Downloads the task's package (progress 0 to 80); stops, keeping what it received, when the task turns Pausing.
        /// </summary>
        public void Run(AppDownloadTask appDownloadTask)
        {
            var task = appDownloadTask.Task;
            var filePath = Path.Combine(settingService.GetAppDefaultFolder(), task.LocalFilePath);
            var tempFilePath = GetTempDownloadFile(filePath);
            try
            {
                // The length of the partial file is the offset to resume from; without the file,
                // the download starts at 0.
                var received = File.Exists(tempFilePath) ? GetFileContentLength(tempFilePath) : 0;
                var request = (HttpWebRequest)WebRequest.Create(appStoreService.GetDownloadUrl(task));
                if (received > 0)
                {
                    // AddRange with a single offset asks for everything from that byte onward:
                    // 1,000 bytes already on disk request bytes 1000 to the end.
                    request.AddRange((long)received);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    // A server that ignores the range sends the whole file with a status other
                    // than 206 Partial Content. The count then restarts at 0, and the file below
                    // is recreated instead of appended to.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        received = 0;
                    }

                    // a response without a length (-1) leaves the total unknown (0)
                    task.TotalBytes = response.ContentLength < 0 ? 0 : received + (ulong)response.ContentLength;
                    // With 1,000 bytes resumed and a ContentLength of 4,000, TotalBytes is 5,000.
                    // Append continues the partial file, and Create truncates any stale one.
                    using (var file = new FileStream(tempFilePath, received > 0 ? FileMode.Append : FileMode.Create))
                    {
                        var buffer = new byte[64 * 1024];
                        int read;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, read);
                            received += (ulong)read;
                            task.ReceivedBytes = received;
                            // Progress is scaled to 80, leaving 80 to 100 for the copy to the
                            // phone: 2,500 of 5,000 bytes gives 40. Multiplying before dividing
                            // keeps the integer result exact to the percent.
                            task.Progress = task.TotalBytes == 0 ? 0 : (int)(received * 80 / task.TotalBytes);
                            if (task.Status == InstallTaskState.Pausing)
                            {
                                // Returning here skips the final move, so the next Run finds the
                                // temporary file and resumes from its length.
                                return;
                            }
                        }

                        // the total of a response without a length is known once all of it is received
                        if (task.TotalBytes == 0)
                        {
                            task.TotalBytes = received;
                            task.Progress = 80;
                        }
                    }
                }

                // File.Delete does nothing when the file is missing, while File.Move fails if the
                // target exists, so any old package is removed first.
                File.Delete(filePath);
                File.Move(tempFilePath, filePath);
            }
            catch (Exception ex)
            {
                logService.Error(ex);
                try
                {
                    // ErrorMessage and Status change together under the write lock, so code
                    // holding the task's Locker sees both changes or neither.
                    task.Locker.EnterWriteLock();
                    task.ErrorMessage = ex.Message;
                    task.Status = InstallTaskState.DownloadFailed;
                }
                finally
                {
                    task.Locker.ExitWriteLock();
                }
            }
        }
    }
}
