namespace Castor.Telemetry
{
    /// <summary>
    /// Marks an item that a log queue carries
    /// </summary>
    public interface ILogItem
    {
    }
}
