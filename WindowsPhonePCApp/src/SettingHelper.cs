/*
 * Builds and creates the app's storage folders. These are a per-user folder under local
 * application data, per-device subfolders inside it, and a shared all-users folder under common
 * application data that holds settings.xml and an Apps folder. Device folder paths are cached in a
 * static dictionary keyed by the raw device id. Shared folders are created on first use and then
 * given Modify rights for the built-in Users group, so local users can write into them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace WindowsPhonePCApp
{
    public static class SettingHelper
    {
        /// <summary>
        /// Maps a raw manufacturer/model id to its sanitized folder path, so the path is computed
        /// only once per id.
        /// </summary>
        private static readonly Dictionary<string, string> deviceDirectories = new Dictionary<string, string>();

        public static readonly string ApplicationName = "WPAssist";

        public static readonly string Microsoft       = "Microsoft";

        /// <summary>
        /// Returns the device folder path without creating the device folder itself.
        /// </summary>
        public static string GetSettingsDirectoryForDevice(
            string manufacturerModelId)
        {
            return GetSettingsDirectoryForDevice(manufacturerModelId, false);
        }

        public static string GetSettingsDirectoryForDevice(
            string manufacturerModelId,
            bool   create)
        {
            string result;

            // The cache is keyed by the unsanitized id. A null id makes the dictionary lookup
            // throw ArgumentNullException.
            if (!deviceDirectories.TryGetValue(manufacturerModelId, out result))
            {
                // Each run of characters that are invalid in file names becomes an underscore
                // separator. For example "a<>b:c" splits into "a", "", "b", "c" and gives
                // "a__b_c". The parent application folder is always created here, whatever create
                // is.
                result = Path.Combine(
                    SettingsDirectoryForApplication(true),
                    string.Join("_", manufacturerModelId.Split(Path.GetInvalidFileNameChars())));

                deviceDirectories[manufacturerModelId] = result;
            }

            // Checked on every call rather than only on a cache miss, so the folder is created
            // even when its path was cached earlier.
            if (create && !Directory.Exists(result))
            {
                Directory.CreateDirectory(result);
            }

            return result;
        }

        public static string SettingsDirectoryForApplication(bool create)
        {
            var path = string.Format(
                "{0}\\{1}\\{2}",
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Microsoft,
                ApplicationName);

            // Only when create is true. With false the returned path may not exist.
            if (create && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        public static string GetDefaultDirectoryForApplication()
        {
            var defaultPath = GetDefaultDirectory();
            var applicationsFolder = Path.Combine(defaultPath, "Apps");

            // The access rule is added only when this call creates the folder. A folder that
            // already exists keeps its current ACL.
            if (!Directory.Exists(applicationsFolder))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(applicationsFolder);
                ModifyAccessRule(dirInfo);
            }
            return applicationsFolder;
        }

        /// <summary>
        /// Returns only the path. The settings file is not created here, though GetDefaultDirectory
        /// may create its folder.
        /// </summary>
        public static string GetDefaultPathForSettingsFile()
        {
            var defaultPath = GetDefaultDirectory();

            return Path.Combine(defaultPath, "settings.xml");
        }

        private static string GetDefaultDirectory()
        {
            // Common application data is shared by all users, unlike the per-user local
            // application data used in SettingsDirectoryForApplication.
            var allUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            var organization = Path.Combine(Microsoft, ApplicationName);

            var result = Path.Combine(allUsers, organization);
            if (!Directory.Exists(result))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(result);
                ModifyAccessRule(dirInfo);
            }

            return result;
        }

        public static void ModifyAccessRule(DirectoryInfo directoryInfo)
        {
            bool bModified    = false;
            var securityInfo  = directoryInfo.GetAccessControl();
            // The well-known BuiltinUsers SID names the local Users group whatever the system
            // language, so no localized group name is needed.
            var securityGroup = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

            // Construct a FileSystemAccessRule based on the Local Group Name
            FileSystemAccessRule newRule = new FileSystemAccessRule(
                securityGroup,
                FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.InheritOnly,
                AccessControlType.Allow);

            // The rule is inheritable by subfolders and files. InheritOnly makes it apply to those
            // children but not to the directory entry itself. Add merges it into the existing ACL
            // rather than replacing the rules already there.
            securityInfo.ModifyAccessRule(
                AccessControlModification.Add,
                newRule,
                out bModified);

            // The change made above lives only in the in-memory security object until it is
            // written back here.
            directoryInfo.SetAccessControl(securityInfo);            
        }
    }
}
