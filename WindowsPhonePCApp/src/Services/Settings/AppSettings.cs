namespace WindowsPhonePCApp.Services.Settings
{
    /// <summary>
    /// The settings that the SettingService keeps in the settings file.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// XmlSerializer runs this constructor before reading the file, so a file that has no
        /// WebStoreUrl keeps this default.
        /// </summary>
        public AppSettings()
        {
            WebStoreUrl = "http://www.windowsphone.com/{0}/store";
        }

        /// <summary>
        /// The folder the app packages are downloaded to.
        /// </summary>
        public string AppDefaultFolder { get; set; }

        /// <summary>
        /// The web store's address, {0} standing for the culture.
        /// </summary>
        public string WebStoreUrl { get; set; }
    }
}
