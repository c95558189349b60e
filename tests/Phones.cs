/*
 * Test helpers that build a fresh phone root for each test and write one folder per phone, holding
 * its properties, an image and an optional lock marker. They also run one startup enumeration on a
 * manager, collecting the DeviceListChanged events it raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Device;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Lays out phone folders for the stand-in device-manager library and enumerates them through the program's DeviceManager.
    /// </summary>
    public static class Phones
    {
        public static string NewRoot()
        {
            // Each call makes a unique folder and overwrites the ALROLIX_DEVICES variable, so only
            // the newest root is published; tests call this before creating their manager.
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wpassist-phones-" + Guid.NewGuid())).FullName;
            Environment.SetEnvironmentVariable("ALROLIX_DEVICES", root);
            return root;
        }

        public static string Add(string root, string id, string firmware = "8.10.14219.341", bool locked = false)
        {
            var folder = Directory.CreateDirectory(Path.Combine(root, id)).FullName;
            // For id "100" the lines read WinMoDeviceId=winmo-100 and ManufacturerModelID=NOKIA
            // RM-100, with a fixed battery level of 76 and a Phone store of 1000000 bytes.
            File.WriteAllText(Path.Combine(folder, "properties.txt"), "WinMoDeviceId=winmo-" + id + "\nManufacturerModelID=NOKIA RM-" + id + "\nFirmwareVersion=" + firmware + "\nBatteryLevel=76\nStorage.Phone=1000000\n");
            File.WriteAllBytes(Path.Combine(folder, "DeviceImage_200.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            if (locked)
            {
                File.WriteAllText(Path.Combine(folder, "locked"), string.Empty);
            }

            return folder;
        }

        public static List<DeviceChangedEventArgs> Enumerate(IDeviceManager manager)
        {
            var changes = new List<DeviceChangedEventArgs>();
            var ended = new ManualResetEvent(false);
            EventHandler<DeviceChangedEventArgs> changed = (sender, e) => changes.Add(e);
            EventHandler<EventArgs> end = (sender, e) => ended.Set();
            manager.DeviceListChanged += changed;
            manager.DeviceEnumerationEnded += end;
            // Handlers are attached before Startup so no early change is lost. The wait fails the
            // test if DeviceEnumerationEnded does not arrive within 10 seconds, and unsubscribing
            // afterwards keeps later events out of the returned list.
            manager.Startup(IntPtr.Zero);
            Assert.True(ended.WaitOne(10000));
            manager.DeviceListChanged -= changed;
            manager.DeviceEnumerationEnded -= end;
            return changes;
        }
    }
}
