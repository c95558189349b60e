/*
 * Keeps the app settings in one in-memory object, loaded once in the constructor from the default
 * settings file, or defaulted when that file is absent. Reads only touch memory, while setting the
 * folder rewrites the whole file at once.
 */
using System.IO;
using WindowsPhonePCApp.Services.Settings;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    public class SettingService : ISettingService
    {
        private readonly ISerializationService serializationService;
        private readonly string settingsFilePath;
        private readonly AppSettings settings;

        public SettingService(ISerializationService serializationService)
        {
            Argument.Check(() => serializationService).IsNotNull();

            this.serializationService = serializationService;
            this.settingsFilePath = SettingHelper.GetDefaultPathForSettingsFile();
            // A settings file that exists but isn't valid XML for AppSettings makes construction
            // throw.
            this.settings = File.Exists(settingsFilePath) ? serializationService.Deserialize<AppSettings>(settingsFilePath) : new AppSettings();
        }

        public string GetAppDefaultFolder()
        {
            return settings.AppDefaultFolder;
        }

        public void SetAppDefaultFolder(string folder)
        {
            settings.AppDefaultFolder = folder;
            // The whole object is written, so WebStoreUrl is saved along with the folder.
            serializationService.Serialize(settings, settingsFilePath);
        }

        public string GetWebStoreUrl()
        {
            return settings.WebStoreUrl;
        }
    }
}
