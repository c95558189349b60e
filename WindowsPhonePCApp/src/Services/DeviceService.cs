/*
 * Holds the current phone and its connection state, and copies packages onto it. SetDeviceState
 * raises ConnectivityChanged only when the state actually changes. TransferContentToDevice throws
 * unless a device is set and the state is RegisteredAndConnected; it then reports the device's
 * copy progress as TransferProgressChanged, rescaled into the top fifth of a task's progress.
 */
using System;
using System.IO;
using Device;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    /// <summary>
    /// The connected phone, its state, and the copying of packages onto it.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        private DeviceState state;

        public event EventHandler ConnectivityChanged;

        public event EventHandler<TransferProgressChangedEventArgs> TransferProgressChanged;

        public IDevice Device { get; set; }

        public DeviceOsVersion PhoneOSVersion { get; set; }

        public DeviceState GetDeviceState()
        {
            return state;
        }

        public void SetDeviceState(DeviceState state)
        {
            if (this.state != state)
            {
                this.state = state;
                if (ConnectivityChanged != null)
                {
                    ConnectivityChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Copies a package onto the phone; its progress runs from 80 (downloaded) to 100 (on the phone).
        /// </summary>
        public void TransferContentToDevice(string filePath)
        {
            // Device is read once into a local, so the null check and the copy use the same
            // object.
            var device = Device;
            if (device == null || state != DeviceState.RegisteredAndConnected)
            {
                throw new InvalidOperationException("No phone is ready.");
            }

            // The event carries the name without its extension: C:\apps\game.xap gives game.
            var name = Path.GetFileNameWithoutExtension(filePath);
            device.CopyFileToDevice(filePath, progress =>
            {
                if (TransferProgressChanged != null)
                {
                    // progress / 5 is integer division: 50 gives 80 + 10 = 90, 100 gives 100, and
                    // 4 still gives 80.
                    TransferProgressChanged(this, new TransferProgressChangedEventArgs(name, 80 + (progress / 5)));
                }
            });
        }
    }
}
