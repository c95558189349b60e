/*
 * Carries the kind of change and the affected device to DeviceListChanged handlers.
 */
using System;

namespace Device
{
    public class DeviceChangedEventArgs : EventArgs
    {
        public DeviceChangeType ChangeType { get; set; }
        public IDevice Device { get; set; }
    }
}
