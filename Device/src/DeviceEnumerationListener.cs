using System;
using System.Management;

namespace Device
{
    public interface IDeviceEnumerationListener : IDisposable
    {
        event EventArrivedEventHandler EventArrived;

        void Start(IntPtr hwnd);

        void Stop();
    }

    /// <summary>
    /// Watches WMI for device changes (a phone plugged or unplugged) and forwards them as EventArrived.
    /// </summary>
    public sealed class DeviceEnumerationListener : IDeviceEnumerationListener
    {
        /// <summary>
        /// Null until Start succeeds and again after Dispose; Stop and Dispose both allow for that.
        /// </summary>
        private ManagementEventWatcher watcher;

        public event EventArrivedEventHandler EventArrived;

        public void Start(IntPtr hwnd)
        {
            try
            {
                // Win32_DeviceChangeEvent fires for any device change, not only phones, so
                // listeners must check again what is present.
                watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent"));
                watcher.EventArrived += OnEventArrived;
                watcher.Start();
            }
            catch (Exception)
            {
                // No WMI here: hot-plug stays off, the phones present are still enumerated at startup
                watcher = null;
            }
        }

        public void Stop()
        {
            if (watcher != null)
            {
                watcher.Stop();
            }
        }

        public void Dispose()
        {
            if (watcher != null)
            {
                // Unhooked before disposing so no event arrives from a disposed watcher.
                watcher.EventArrived -= OnEventArrived;
                watcher.Dispose();
                watcher = null;
            }
        }

        /// <summary>
        /// Raised on a WMI thread, with this listener as sender.
        /// </summary>
        private void OnEventArrived(object sender, EventArrivedEventArgs e)
        {
            if (EventArrived != null)
            {
                EventArrived(this, e);
            }
        }
    }
}
