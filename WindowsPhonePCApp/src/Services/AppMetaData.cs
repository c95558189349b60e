/*
 * Carries an app's store-reported version string and supported device OS versions.
 */
using System.Collections.Generic;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    public class AppMetaData
    {
        public string AppVersion { get; set; }
        public List<DeviceOsVersion> SupportedOSVersion { get; set; }
    }
}
