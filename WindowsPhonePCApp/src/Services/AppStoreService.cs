/*
 * Works against the phone store website: builds an app's info and download addresses from an
 * AppInstallTask, parses a pasted info address into a new task, and scrapes an info page's HTML
 * for the current version and supported OS versions. GetAppMetaData logs and returns null on
 * network errors or when the page lacks the expected markup, so callers must handle null. Parsing
 * relies on fixed regular expressions and on a fixed nine-segment address layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    public class AppStoreService : IAppStoreService
    {
        /// <summary>
        /// Non-greedy captures with Singleline, so a value spanning line breaks still matches but
        /// stops at the first closing tag.
        /// </summary>
        private static readonly Regex appVersionRegex = new Regex(@"<span itemprop=""softwareVersion"">(.*?)</span>", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex appOSRegex = new Regex(@"<li itemprop=""operatingSystems"">(.*?)</li>", RegexOptions.Singleline | RegexOptions.Compiled);

        private readonly ILogService logService;

        public AppStoreService(ILogService logService)
        {
            Argument.Check(() => logService).IsNotNull();
            
            this.logService = logService;
        }

        /// <summary>
        /// Only the first softwareVersion span is used, while every operatingSystems item adds one
        /// version; if either is missing an ArgumentException is thrown, which the filter below
        /// turns into a logged null return, as it does for a WebException.
        /// </summary>
        public AppMetaData GetAppMetaData(string appInfoUrl)
        {
            string appVersion = "";
            List<DeviceOsVersion> supportedOsVersions = new List<DeviceOsVersion>();

            HttpWebRequest appInfoWebRequest = (HttpWebRequest)WebRequest.Create(appInfoUrl);
            appInfoWebRequest.CookieContainer = new CookieContainer();
            appInfoWebRequest.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            appInfoWebRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1) AppleWebKit/535.1 (KHTML, like Gecko) Chrome/14.0.835.202 Safari/535.1";

            appInfoWebRequest.KeepAlive = true;
            appInfoWebRequest.ContentType = "application/x-www-form-urlencoded";
            appInfoWebRequest.Method = "GET";
            try
            {
                using (WebResponse appInfoWebResponse = appInfoWebRequest.GetResponse())
                {
                    using (Stream stream = appInfoWebResponse.GetResponseStream())
                    {
                        Encoding encode = Encoding.GetEncoding("utf-8");
                        using (StreamReader streamReader = new StreamReader(stream, encode))
                        {
                            string appInfoWebResponseStr = streamReader.ReadToEnd();

                            GroupCollection appVersionGroups = appVersionRegex.Match(appInfoWebResponseStr).Groups;
                            if (appVersionGroups[1].Success)
                            {
                                appVersion = appVersionGroups[1].Value;
                            }
                            else
                            {
                                throw new ArgumentException("appInfoUrl");
                            }

                            MatchCollection windowsAppOSVersionMatches = appOSRegex.Matches(appInfoWebResponseStr);
                            if (windowsAppOSVersionMatches.Count > 0)
                            {
                                for (int i = 0; i < windowsAppOSVersionMatches.Count; i++)
                                {
                                    // Takes the last space-separated word of the item text, e.g.
                                    // an item whose text ends in " 8.0" yields
                                    // CreateInstance("8.0").
                                    supportedOsVersions.Add(DeviceOsVersion.CreateInstance(windowsAppOSVersionMatches[i].Groups[1].Value.Split(new char[] { ' ' }).Last()));
                                }
                            }
                            else
                            {
                                throw new ArgumentException("appInfoUrl");
                            }
                        }
                    }
                }

                return new AppMetaData()
                {
                    AppVersion = appVersion,
                    SupportedOSVersion = supportedOsVersions
                };
            }
            catch (Exception ex) when (ex is WebException || ex is ArgumentException)
            {
                logService.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// The address is built only from Market, Type, Name and Guid, in that order, with no
        /// escaping of the values.
        /// </summary>
        public string GetAppInfoUrl(AppInstallTask appInstallTask)
        {
            return string.Format("http://www.windowsphone.com/{0}/store/{1}/{2}/{3}",
                appInstallTask.Market,
                appInstallTask.Type,
                appInstallTask.Name,
                appInstallTask.Guid);
        }

        /// <summary>
        /// Same segments as GetAppInfoUrl, with a xap path and a regular app type query appended.
        /// </summary>
        public string GetDownloadUrl(AppInstallTask appInstallTask)
        {
            return string.Format("http://www.windowsphone.com/{0}/store/{1}/{2}/{3}/xap?apptype=regular",
                appInstallTask.Market,
                appInstallTask.Type,
                appInstallTask.Name,
                appInstallTask.Guid);
        }

        /// <summary>
        /// Expects exactly nine non-empty slash-separated segments: scheme, host, market, an unread
        /// segment, type, name, guid, display name and image source; the empty segment between the
        /// two slashes after the scheme is dropped by the filter. Name, display name and image
        /// source are percent-decoded, so a slash inside them must stay escaped or the count
        /// breaks.
        /// </summary>
        public AppInstallTask CreateAppInstallTaskFromUrl(string appInfoUrl)
        {
            if (string.IsNullOrEmpty(appInfoUrl))
            {
                throw new ArgumentException("appInfoUrl");
            }

            var appInfoUrlParts = appInfoUrl.Split(new char[] { '/' });

            var appInfoUrlPartsInfo = appInfoUrlParts.Select(p => p.Trim()).Where(p => !string.IsNullOrEmpty(p)).ToList();

            if (appInfoUrlPartsInfo.Count != 9)
            {
                throw new ArgumentException("appInfoUrl");
            }

            var market = appInfoUrlPartsInfo[2];
            var type = appInfoUrlPartsInfo[4];
            var name = Uri.UnescapeDataString(appInfoUrlPartsInfo[5]);
            var guid = appInfoUrlPartsInfo[6];

            var appDisplayName = Uri.UnescapeDataString(appInfoUrlPartsInfo[7]);
            var imgSrc = Uri.UnescapeDataString(appInfoUrlPartsInfo[8]);

            var timeStamp = DateTime.UtcNow;

            // New tasks start at version 0.0.0 with no supported OS versions and a UTC timestamp,
            // which SaveApps writes in round-trip form.
            var task = new AppInstallTask(market, type, guid, "0.0.0",
                new List<DeviceOsVersion>(),
                appDisplayName, name, timeStamp)
            {
                Status = InstallTaskState.WaitForDownload,
                ImgSrc = imgSrc
            };            

            return task;
        }
    }
}
