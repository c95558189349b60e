using WindowsPhonePCApp.Models;

namespace WindowsPhonePCApp.Services
{
    /// <summary>
    /// A download slot: the app install task it downloads.
    /// </summary>
    public class AppDownloadTask
    {
        /// <summary>
        /// Set by a download worker just before it hands this slot to the download service.
        /// </summary>
        public AppInstallTask Task { get; set; }
    }
}
