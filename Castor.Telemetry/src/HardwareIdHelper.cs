/*
 * Provides a per-user id that stays the same across runs. GetId returns the cached value if there
 * is one. Otherwise it reads the id from the current user's registry key. If that read gives
 * nothing, it creates a new GUID string and stores it there. Read failures become an empty string
 * and write failures are swallowed. So GetId still returns an id when it cannot be saved, though
 * the next process will then create another.
 */
namespace Castor.Telemetry
{
    using System;
    using Microsoft.Win32;

    public static class HardwareIdHelper
    {
        private const string HardwareIdKey = "hardwareId";
        private const string RegPath = @"Software\Microsoft\WPAssist\";

        private static string hardwareId;

        public static string GetId()
        {
            if (!string.IsNullOrEmpty(hardwareId))
            {
                return hardwareId;
            }

            // OpenSubKey returns null when the key is absent; GetKeyAsString turns that into an
            // empty string and closes whatever key it was handed.
            hardwareId = GetKeyAsString(Registry.CurrentUser.OpenSubKey(RegPath), HardwareIdKey);
            if (string.IsNullOrEmpty(hardwareId))
            {
                hardwareId = CreateHardwareId();
                WriteKey(HardwareIdKey, hardwareId);
            }

            return hardwareId;
        }

        private static string CreateHardwareId()
        {
            return Guid.NewGuid().ToString();
        }

        private static string GetKeyAsString(RegistryKey registryKey, string keyName)
        {
            try
            {
                if (registryKey != null)
                {
                    // A value of another registry type makes the cast throw, which yields empty,
                    // so GetId replaces it with a fresh id.
                    return (string)registryKey.GetValue(keyName);
                }

                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }

        private static void WriteKey(string keyName, object value)
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.CurrentUser.OpenSubKey(RegPath, true);
                if (rk == null)
                {
                    // CreateSubKey returns a writable key, so SetValue works on first run.
                    rk = Registry.CurrentUser.CreateSubKey(RegPath);
                }

                rk.SetValue(keyName, value);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
            }
        }
    }
}
