namespace Device
{
    /// <summary>
    /// The aliases below share values, so RegisteredAndConnected and Ready compare equal.
    /// </summary>
    public enum DeviceState
    {
        Created = 0,
        Enumerated,
        Ready,
        DeviceLocked,
        Unhealthy,

        // the install service's name for a usable phone
        RegisteredAndConnected = Ready
    }

    public enum DeviceChangeType
    {
        Added,
        Removed,
        StateChange,

        // the phone status view's names for the same changes
        Arrived = Added,
        Left = Removed,
        ContentChanged = StateChange
    }
}
