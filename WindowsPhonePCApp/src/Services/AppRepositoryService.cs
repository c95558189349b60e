/*
 * Persists the list of app install tasks to an XML file in the app default folder and rebuilds the
 * list on load. SaveApps writes one App element per task with its identity, version, supported OS
 * versions, local file path, total size and timestamp; GetAppInstallTasks reads those elements
 * back through TryGetString. Received bytes, status and progress are not stored; each load derives
 * them from whether the finished file or its temporary download file exists and from its length.
 * Both methods rebuild the file path from the setting service on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    public class AppRepositoryService : IAppRepositoryService
    {
        private readonly ILogService logService;
        private readonly ISettingService settingService;

        public AppRepositoryService(ILogService logService, ISettingService settingService)
        {
            Argument.Check(() => logService).IsNotNull();
            Argument.Check(() => settingService).IsNotNull();

            this.logService = logService;
            this.settingService = settingService;
        }

        /// <summary>
        /// Returns an empty list when the config file is absent or is not well-formed XML; entries
        /// missing any required element, or with an unparsable TimeStamp, are skipped while the
        /// rest still load.
        /// </summary>
        public List<AppInstallTask> GetAppInstallTasks()
        {
            var appInstallTasks = new List<AppInstallTask>();

            var appInstallTaskConfigFilePath = Path.Combine(settingService.GetAppDefaultFolder(), "AppInstallTask.config.xml");
            var appConfigurationDoc = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities that the
            // file refers to.
            appConfigurationDoc.XmlResolver = null;
            if (File.Exists(appInstallTaskConfigFilePath))
            {
                try
                {
                    appConfigurationDoc.Load(appInstallTaskConfigFilePath);
                }
                catch (XmlException ex)
                {
                    logService.Error(ex);
                    return appInstallTasks;
                }

                // The XPath matches App elements at any depth, not only direct children of
                // AppConfiguration.
                var appNodeList = appConfigurationDoc.SelectNodes("//App");
                if (appNodeList != null)
                {
                    for (int i = 0; i < appNodeList.Count; i++)
                    {
                        var appInfoNode = appNodeList[i];

                        AppInstallTask appInstallTask = null;

                        string marketStr = string.Empty, guidStr = string.Empty, nameStr = string.Empty, appDisplayNameStr = string.Empty, typeStr = string.Empty, verStr = string.Empty, supportedOsVerStr = string.Empty;
                        string localFilePath = string.Empty, imgSrc = string.Empty;
                        string totalBytesStr = string.Empty;
                        UInt64 totalBytes = 0;
                        string timeStampStr = string.Empty;

                        // The && chain short-circuits, so the first missing child element ends the
                        // lookups and the entry is dropped without a log entry; element order
                        // inside App does not matter because each child is selected by name.
                        bool parseSucceed = TryGetString(appInfoNode, "Market", out marketStr) &&
                            TryGetString(appInfoNode, "GUID", out guidStr) &&
                            TryGetString(appInfoNode, "Name", out nameStr) &&
                            TryGetString(appInfoNode, "AppDisplayName", out appDisplayNameStr) &&
                            TryGetString(appInfoNode, "Type", out typeStr) &&
                            TryGetString(appInfoNode, "Version", out verStr) &&
                            TryGetString(appInfoNode, "SupportedOSVersion", out supportedOsVerStr) &&
                            TryGetString(appInfoNode, "LocalFilePath", out localFilePath) &&
                            TryGetString(appInfoNode, "ImgSrc", out imgSrc) &&
                            TryGetString(appInfoNode, "TotalBytes", out totalBytesStr);

                        if (parseSucceed)
                        {
                            totalBytes = Convert.ToUInt64(totalBytesStr);
                            // TimeStamp is also required, but it is looked up only once all the
                            // other elements were found.
                            parseSucceed = TryGetString(appInfoNode, "TimeStamp", out timeStampStr);
                        }

                        if (parseSucceed)
                        {
                            var timeStamp = DateTime.Now;

                            try
                            {
                                // RoundtripKind keeps the Kind written by the round-trip format in
                                // SaveApps, so a UTC timestamp reloads as UTC.
                                timeStamp = DateTime.Parse(timeStampStr, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind);
                            }
                            catch (FormatException ex)
                            {
                                logService.Error(ex);
                                // A bad timestamp skips only this entry; the loop goes on with the
                                // next App element.
                                continue;
                            }

                            UInt64 receivedBytes = 0;

                            var appInstallFilePath = Path.Combine(settingService.GetAppDefaultFolder(), localFilePath);
                            // The order of the checks below matters: a temp file wins even if the
                            // finished file also exists, keeping the stored TotalBytes and
                            // counting only the temp file's length as received.
                            var appInstallTempFilePath = AppDownloadService.GetTempDownloadFile(appInstallFilePath);

                            if (!File.Exists(appInstallTempFilePath) &&
                                !File.Exists(appInstallFilePath))
                            {
                                // With neither file on disk both counts reset, which later forces
                                // WaitForDownload and zero progress whatever TotalBytes was saved.
                                totalBytes = 0;
                                receivedBytes = 0;
                            }
                            else if (File.Exists(appInstallTempFilePath))
                            {
                                receivedBytes = AppDownloadService.GetFileContentLength(appInstallTempFilePath);
                            }
                            else if (File.Exists(appInstallFilePath))
                            {
                                // Only the finished file exists: its length becomes both total and
                                // received, so the task reads as fully downloaded.
                                var fileContentLength = AppDownloadService.GetFileContentLength(appInstallFilePath);
                                totalBytes = fileContentLength;
                                receivedBytes = fileContentLength;
                            }

                            var supportedOsVersions = new List<DeviceOsVersion>();

                            // Semicolon list as written by SaveApps; RemoveEmptyEntries turns an
                            // empty string into an empty list.
                            var supportedOsVersionStrs = supportedOsVerStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var supportedOsVersionStr in supportedOsVersionStrs)
                            {
                                supportedOsVersions.Add(DeviceOsVersion.CreateInstance(supportedOsVersionStr));
                            }

                            appInstallTask = new AppInstallTask(marketStr, typeStr, guidStr, verStr,
                                supportedOsVersions,
                                appDisplayNameStr, nameStr, timeStamp);

                            appInstallTask.LocalFilePath = localFilePath;
                            appInstallTask.IsSelected = false;
                            appInstallTask.TotalBytes = totalBytes;
                            appInstallTask.ReceivedBytes = receivedBytes;
                            // A zero total counts as not downloaded even though received equals
                            // total: 0 of 0 gives WaitForDownload, 500 of 500 gives
                            // DownloadCompleted, 300 of 500 gives WaitForDownload.
                            appInstallTask.Status = (receivedBytes < totalBytes || totalBytes == 0) ? InstallTaskState.WaitForDownload : InstallTaskState.DownloadCompleted;
                            appInstallTask.ImgSrc = imgSrc;

                            // Download progress is scaled to 0–80, e.g. 50 of 200 bytes gives 50 *
                            // 80 / 200 = 20; the product is formed in UInt64 before dividing, and
                            // a zero total yields 0 instead of a division by zero.
                            appInstallTask.Progress = appInstallTask.TotalBytes > 0 ? (int)(appInstallTask.ReceivedBytes * 80 / appInstallTask.TotalBytes) : 0;

                            appInstallTasks.Add(appInstallTask);
                        }

                    }
                }
            }

            return appInstallTasks;
        }

        /// <summary>
        /// Overwrites the whole config file with exactly the given tasks, so tasks left out of the
        /// list are gone on the next load; an empty list writes an empty AppConfiguration root.
        /// ReceivedBytes, Status, IsSelected and Progress are not written.
        /// </summary>
        public void SaveApps(List<AppInstallTask> appInstallTasks)
        {
            /* XML
             * 
             * <AppConfiguration>
             *  <App>
             *      <Market></Market>
             *      <GUID></GUID>
             *      <Version></Version>
             *      ...
             *      ...
             *  </App>
             *  ...  
             * </AppConfiguration>   
             */

            var appConfigurationDoc = new XmlDocument();

            var appInstallTaskConfigFilePath = Path.Combine(settingService.GetAppDefaultFolder(), "AppInstallTask.config.xml");
            var appConfigurationEle = appConfigurationDoc.CreateElement("AppConfiguration");

            foreach (var task in appInstallTasks)
            {
                var appEle = appConfigurationDoc.CreateElement("App");

                var marketEle = appConfigurationDoc.CreateElement("Market");
                marketEle.InnerText = task.Market;
                appEle.AppendChild(marketEle);

                var guidEle = appConfigurationDoc.CreateElement("GUID");
                guidEle.InnerText = task.Guid;
                appEle.AppendChild(guidEle);

                var nameEle = appConfigurationDoc.CreateElement("Name");
                nameEle.InnerText = task.Name;
                appEle.AppendChild(nameEle);

                var appDisplayNameEle = appConfigurationDoc.CreateElement("AppDisplayName");
                appDisplayNameEle.InnerText = task.AppDisplayName;
                appEle.AppendChild(appDisplayNameEle);

                var typeEle = appConfigurationDoc.CreateElement("Type");
                typeEle.InnerText = task.Type;
                appEle.AppendChild(typeEle);

                var versionEle = appConfigurationDoc.CreateElement("Version");
                versionEle.InnerText = task.AppVersion;
                appEle.AppendChild(versionEle);

                var imgSrcEle = appConfigurationDoc.CreateElement("ImgSrc");
                imgSrcEle.InnerText = task.ImgSrc;
                appEle.AppendChild(imgSrcEle);

                var supportedOsVersionEle = appConfigurationDoc.CreateElement("SupportedOSVersion");
                // Joined with ';' to match the split in GetAppInstallTasks; each version's
                // ToString text must be readable again by DeviceOsVersion.CreateInstance.
                supportedOsVersionEle.InnerText = string.Join(";", task.SupportedOsVersion.Select(obj => obj.ToString()).ToArray());
                appEle.AppendChild(supportedOsVersionEle);

                var downloadFilePathEle = appConfigurationDoc.CreateElement("LocalFilePath");
                downloadFilePathEle.InnerText = task.LocalFilePath;
                appEle.AppendChild(downloadFilePathEle);

                var totalBytesEle = appConfigurationDoc.CreateElement("TotalBytes");
                totalBytesEle.InnerText = task.TotalBytes.ToString();
                appEle.AppendChild(totalBytesEle);

                var timeStampEle = appConfigurationDoc.CreateElement("TimeStamp");
                // Round-trip format with the invariant culture, so the DateTimeKind survives the
                // RoundtripKind parse on load.
                timeStampEle.InnerText = task.TimeStamp.ToString("o", CultureInfo.InvariantCulture);
                appEle.AppendChild(timeStampEle);

                appConfigurationEle.AppendChild(appEle);
            }

            appConfigurationDoc.AppendChild(appConfigurationEle);

            try
            {
                // Only XmlException is caught and logged here; other exceptions thrown by Save
                // reach the caller.
                appConfigurationDoc.Save(appInstallTaskConfigFilePath);
            }
            catch (XmlException ex)
            {
                logService.Error(ex);
            }
        }

        /// <summary>
        /// Reads the InnerText of the first direct child element with the given name. Returns false
        /// with the value left empty when no such child exists, so an empty element still counts as
        /// present.
        /// </summary>
        private static bool TryGetString(XmlNode app, string name, out string value)
        {
            value = string.Empty;

            var node = app.SelectSingleNode(name);
            if (node != null)
            {
                value = node.InnerText;
                return true;
            }

            return false;
        }
    }
}
