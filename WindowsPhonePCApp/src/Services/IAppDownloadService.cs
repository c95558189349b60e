/*
 * Declares one operation that runs a given app download task.
 */
namespace WindowsPhonePCApp.Services
{
    public interface IAppDownloadService
    {
        void Run(AppDownloadTask appDownloadTask);
    }
}
