/*
 * Declares store lookups: metadata for an info URL, a task's info and download URLs, and tasks
 * built from URLs.
 */
using WindowsPhonePCApp.Models;

namespace WindowsPhonePCApp.Services
{
    public interface IAppStoreService
    {
        AppMetaData GetAppMetaData(string appInfoUrl);

        string GetAppInfoUrl(AppInstallTask appInstallTask);

        string GetDownloadUrl(AppInstallTask appInstallTask);

        AppInstallTask CreateAppInstallTaskFromUrl(string appInfoUrl);
    }
}
