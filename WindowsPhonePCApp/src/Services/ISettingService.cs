/*
 * Declares getting and setting the default app folder, and reading the store URL.
 */
namespace WindowsPhonePCApp.Services
{
    public interface ISettingService
    {
        string GetAppDefaultFolder();

        void SetAppDefaultFolder(string folder);

        string GetWebStoreUrl();
    }
}
