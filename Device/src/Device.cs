using AlrolixDeviceManagerLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace Device
{
    /// <summary>
    /// A phone, read through its device-manager endpoint.
    /// </summary>
    public sealed class Device : IDevice
    {
        private const string PhoneStorage = "Phone";
        private const int UnlockPollMilliseconds = 250;
        private readonly IDeviceEndpoint endpoint;
        private readonly IPortableDeviceValuesFactory valuesFactory;
        private readonly ManualResetEvent shutdownEvent = new ManualResetEvent(false);

        /// <summary>
        /// Reads the phone immediately, so State starts as Ready, DeviceLocked or Unhealthy.
        /// </summary>
        public Device(IDeviceEndpoint endpoint, IPortableDeviceValuesFactory valuesFactory)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            if (valuesFactory == null)
            {
                throw new ArgumentNullException("valuesFactory");
            }

            this.endpoint = endpoint;
            this.valuesFactory = valuesFactory;
            // Everything is assigned before ReadDevice, which relies on StorageDevices being
            // non-null.
            DeviceID = endpoint.DeviceId;
            StorageDevices = new Dictionary<string, StorageDevice>();
            State = ReadDevice();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler DeviceUnlockedEvent;

        public string DeviceID { get; private set; }
        public DeviceState State { get; private set; }
        public string WinMoDeviceId { get; private set; }
        public string ManufacturerModelID { get; private set; }
        public string FirmwareVersion { get; private set; }
        public int BatteryLevel { get; private set; }
        public Dictionary<string, StorageDevice> StorageDevices { get; private set; }

        /// <summary>
        /// Waits in the background for the phone to be unlocked, then reads it and raises DeviceUnlockedEvent.
        /// </summary>
        public void NotifyWhenUnlockedAsync()
        {
            // Polls every 250 ms on a background thread until the phone unlocks or Shutdown is
            // called; after an unlock it rereads the phone and raises the event once. Each call
            // starts another thread.
            var unlockWatcher = new Thread(() =>
            {
                while (!shutdownEvent.WaitOne(UnlockPollMilliseconds))
                {
                    if (!endpoint.IsLocked)
                    {
                        State = ReadDevice();
                        if (DeviceUnlockedEvent != null)
                        {
                            // Raised on the watcher thread, not the caller's.
                            DeviceUnlockedEvent(this, EventArgs.Empty);
                        }
                        return;
                    }
                }
            }) { IsBackground = true, Name = "Device unlock watcher " + DeviceID };
            unlockWatcher.Start();
        }

        public void LoadDeviceImagesToDirectory(string directory)
        {
            using (var image = endpoint.OpenDeviceImage())
            using (var file = File.Create(Path.Combine(directory, "DeviceImage_200.png")))
            {
                image.CopyTo(file);
            }
        }

        /// <summary>
        /// Copies a file into the phone's storage, reporting the percentage copied.
        /// </summary>
        public void CopyFileToDevice(string filePath, Action<int> progressChanged)
        {
            using (var source = File.OpenRead(filePath))
            {
                // The size is declared up front, so the whole file length must be known before
                // writing starts.
                var properties = valuesFactory.CreateObjectProperties(Path.GetFileName(filePath), (ulong)source.Length);
                using (var target = endpoint.CreateObject(PhoneStorage, properties))
                {
                    var buffer = new byte[64 * 1024];
                    long copied = 0;
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        copied += read;
                        // Percent of bytes copied so far: 32 KiB of 128 KiB gives 25. Multiplying
                        // as long avoids overflow on large files.
                        progressChanged((int)(copied * 100 / source.Length));
                    }
                }

                // A zero-length file never enters the loop, so 100 is reported here instead.
                if (source.Length == 0)
                {
                    progressChanged(100);
                }
            }

            // Read again so that free space reflects the copy.
            State = ReadDevice();
        }

        public void Shutdown()
        {
            shutdownEvent.Set();
        }

        /// <summary>
        /// Reads the phone's properties and, unless it is locked, its battery and storage; Unhealthy when the phone can't be read.
        /// </summary>
        private DeviceState ReadDevice()
        {
            try
            {
                // Identity properties are read even while locked; battery and storage only once
                // unlocked.
                WinMoDeviceId = endpoint.GetProperty("WinMoDeviceId");
                ManufacturerModelID = endpoint.GetProperty("ManufacturerModelID");
                FirmwareVersion = endpoint.GetProperty("FirmwareVersion");

                if (endpoint.IsLocked)
                {
                    return DeviceState.DeviceLocked;
                }

                // A missing BatteryLevel counts as 0; a non-numeric one throws and the device
                // reads as Unhealthy.
                var batteryLevel = int.Parse(endpoint.GetProperty("BatteryLevel") ?? "0");
                if (batteryLevel != BatteryLevel)
                {
                    BatteryLevel = batteryLevel;
                    OnPropertyChanged("BatteryLevel");
                }

                ulong totalBytes, freeBytes;
                endpoint.GetStorageCapacity(PhoneStorage, out totalBytes, out freeBytes);
                StorageDevice storage;
                if (!StorageDevices.TryGetValue(PhoneStorage, out storage) || storage.TotalBytes != totalBytes || storage.FreeBytes != freeBytes)
                {
                    // A new dictionary replaces the old one rather than changing it, so a listener
                    // still holding the previous dictionary never sees it change.
                    StorageDevices = new Dictionary<string, StorageDevice>(StorageDevices);
                    StorageDevices[PhoneStorage] = new StorageDevice { TotalBytes = totalBytes, FreeBytes = freeBytes };
                    OnPropertyChanged("StorageDevices");
                }

                return DeviceState.Ready;
            }
            catch (Exception)
            {
                // Any failure gives Unhealthy; properties read before the failure keep their new
                // values.
                return DeviceState.Unhealthy;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
