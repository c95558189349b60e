/*
 * Keeps the list of connected phones. It is started with a window handle and shut down explicitly,
 * and it raises events when the list changes and around enumeration.
 */
using System;
using System.Collections.Generic;

namespace Device
{
    public interface IDeviceManager : IDisposable
    {
        event EventHandler<DeviceChangedEventArgs> DeviceListChanged;
        event EventHandler<EventArgs> DeviceEnumerationStarted;
        event EventHandler<EventArgs> DeviceEnumerationEnded;

        List<IDevice> Devices { get; }

        void Startup(IntPtr hwnd);

        void Shutdown();
    }
}
