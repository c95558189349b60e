/*
 * A connected phone as the rest of the program sees it: its identifiers, state, firmware, battery
 * level and storages keyed by name. It raises PropertyChanged and an unlock event, and offers
 * operations to wait for unlocking, copy a file onto the phone with progress, load its images into
 * a folder and shut it down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Device
{
    public interface IDevice : INotifyPropertyChanged
    {
        event EventHandler DeviceUnlockedEvent;

        string DeviceID { get; }

        DeviceState State { get; }

        string WinMoDeviceId { get; }

        string ManufacturerModelID { get; }

        string FirmwareVersion { get; }

        int BatteryLevel { get; }

        Dictionary<string, StorageDevice> StorageDevices { get; }

        void NotifyWhenUnlockedAsync();

        void LoadDeviceImagesToDirectory(string directory);

        /// <summary>
        /// DeviceService maps each reported value p to 80 + p / 5, so a p of 0 to 100 spans 80 to
        /// 100.
        /// </summary>
        void CopyFileToDevice(string filePath, Action<int> progressChanged);

        void Shutdown();
    }

    /// <summary>
    /// A storage of the phone, such as "Phone"
    /// </summary>
    public class StorageDevice
    {
        public ulong TotalBytes { get; set; }

        public ulong FreeBytes { get; set; }
    }
}
