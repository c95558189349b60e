/*
 * Drives the program's DeviceManager against phone folders laid out by Phones and checks what it
 * reports: which phones startup enumeration adds, their parsed properties and states, removal and
 * shutdown, a locked phone turning ready, and a file copied onto phone storage. Each test first
 * makes a fresh root with Phones.NewRoot, which publishes it through an environment variable, and
 * then creates a manager. Phones.Enumerate runs Startup and waits for enumeration to end before
 * the assertions run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Device;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        [Fact]
        public void StartupDetectsTheReadablePhonesPresent()
        {
            var root = Phones.NewRoot();
            Phones.Add(root, "100");
            // Phone 200 gets a folder but loses its properties.txt, so the single Added change
            // expected below belongs to phone 100; the unreadable folder must not be reported.
            File.Delete(Path.Combine(Phones.Add(root, "200"), "properties.txt"));
            var manager = DeviceManager.CreateInstance();
            var started = false;
            // Subscribed before Enumerate calls Startup, so the flag shows that
            // DeviceEnumerationStarted was raised during that run.
            EventHandler<EventArgs> start = (sender, e) => started = true;
            manager.DeviceEnumerationStarted += start;

            var added = Phones.Enumerate(manager).Where(c => c.ChangeType == DeviceChangeType.Added).ToList();
            manager.DeviceEnumerationStarted -= start;

            Assert.True(started);
            var device = Assert.Single(added).Device;
            // Devices must hold exactly the one added device, and it must be the same object
            // handed out in the event.
            Assert.Equal(new[] { device }, manager.Devices);
            Assert.Equal("100", device.DeviceID);
            Assert.Equal(DeviceState.Ready, device.State);
            Assert.Equal(DeviceState.RegisteredAndConnected, device.State);
            // Every value here comes from the properties text that Phones.Add writes for id 100:
            // model and WinMo id are built from the id, battery is 76, and the Phone store holds
            // 1000000 bytes with nothing used yet, so free equals total.
            Assert.Equal("NOKIA RM-100", device.ManufacturerModelID);
            Assert.Equal("winmo-100", device.WinMoDeviceId);
            Assert.Equal("8.10.14219.341", device.FirmwareVersion);
            Assert.Equal(76, device.BatteryLevel);
            Assert.Equal(1000000UL, device.StorageDevices["Phone"].TotalBytes);
            Assert.Equal(1000000UL, device.StorageDevices["Phone"].FreeBytes);

            // a phone unplugged is removed; Shutdown ends a manager and its devices
            Directory.Delete(Path.Combine(root, "100"), true);
            // Enumerating the same manager again reports exactly one change, Left, for the deleted
            // folder; phone 200 stays unreported.
            Assert.Equal(DeviceChangeType.Left, Assert.Single(Phones.Enumerate(manager)).ChangeType);
            Phones.Add(root, "300");
            // This second manager, built directly with a listener, should see only phone 300,
            // because 100 is gone and 200 is still unreadable; Shutdown must then empty its
            // Devices.
            var other = new DeviceManager(new DeviceEnumerationListener());
            Phones.Enumerate(other);
            Assert.Single(other.Devices);
            other.Shutdown();
            Assert.Empty(other.Devices);
        }

        [Fact]
        public void ALockedPhoneBecomesReadyOnceUnlocked()
        {
            // The empty lock marker file makes the phone enumerate as DeviceLocked: firmware is
            // still read, but no storage and a zero battery level are expected until unlock.
            var folder = Phones.Add(Phones.NewRoot(), "400", locked: true);
            var manager = DeviceManager.CreateInstance();
            var device = Phones.Enumerate(manager).Single(c => c.ChangeType == DeviceChangeType.Added).Device;
            Assert.Equal(DeviceState.DeviceLocked, device.State);
            Assert.Equal("8.10.14219.341", device.FirmwareVersion);
            Assert.Empty(device.StorageDevices);
            Assert.Equal(0, device.BatteryLevel);

            var changed = new List<string>();
            // Handlers are attached before the marker is removed, so the property changes and the
            // ContentChanged event raised by unlocking are not missed.
            device.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            var unlocked = new ManualResetEvent(false);
            manager.DeviceListChanged += (sender, e) => { if (e.ChangeType == DeviceChangeType.ContentChanged && e.Device == device) unlocked.Set(); };
            File.Delete(Path.Combine(folder, "locked"));

            // Waits up to 5 seconds for this device's ContentChanged; the assertions after it rely
            // on the refreshed properties.
            Assert.True(unlocked.WaitOne(5000));
            Assert.Equal(DeviceState.Ready, device.State);
            Assert.Equal(1000000UL, device.StorageDevices["Phone"].FreeBytes);
            Assert.Contains("BatteryLevel", changed);
            Assert.Equal(76, device.BatteryLevel);
        }

        [Fact]
        public void AFileCopiedToThePhoneTakesItsSpace()
        {
            var folder = Phones.Add(Phones.NewRoot(), "500");
            var device = Phones.Enumerate(DeviceManager.CreateInstance()).Single(c => c.ChangeType == DeviceChangeType.Added).Device;
            var changed = new List<string>();
            device.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // A 200000-byte file in the temp folder, named with a fresh Guid so runs do not
            // collide.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xap");
            File.WriteAllBytes(file, new byte[200000]);
            var progress = new List<int>();

            device.CopyFileToDevice(file, progress.Add);

            // The copy lands under storage/Phone in the phone's folder and keeps its name.
            // Progress must end at 100 after several reports, and free space drops from 1000000 to
            // 1000000 - 200000 = 800000.
            Assert.Equal(200000, new FileInfo(Path.Combine(folder, "storage", "Phone", Path.GetFileName(file))).Length);
            Assert.Equal(100, progress.Last());
            Assert.True(progress.Count > 1);
            Assert.Equal(800000UL, device.StorageDevices["Phone"].FreeBytes);
            Assert.Contains("StorageDevices", changed);

            // no room left for a larger file
            File.WriteAllBytes(file, new byte[900000]);
            // 900000 bytes exceed the 800000 left, so the copy must throw; any exception type
            // passes.
            Assert.ThrowsAny<Exception>(() => device.CopyFileToDevice(file, p => { }));

            var images = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // DeviceImage_200.png was written into the phone folder by Phones.Add, and loading
            // images must copy it into the target directory.
            device.LoadDeviceImagesToDirectory(images);
            Assert.True(File.Exists(Path.Combine(images, "DeviceImage_200.png")));
        }
    }
}
