/*
 * Declares the current phone, its OS version and state, events for connectivity and transfer
 * progress, and copying a file to the phone.
 */
using System;
using Device;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    public interface IDeviceService
    {
        event EventHandler ConnectivityChanged;

        event EventHandler<TransferProgressChangedEventArgs> TransferProgressChanged;

        IDevice Device { get; set; }

        DeviceOsVersion PhoneOSVersion { get; set; }

        DeviceState GetDeviceState();

        void SetDeviceState(DeviceState state);

        void TransferContentToDevice(string filePath);
    }
}
