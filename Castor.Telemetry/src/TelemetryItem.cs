/*
 * Holds one event's key-value data, its event type and an immediate-send flag.
 */
namespace Castor.Telemetry
{
    using System.Collections.Generic;

    public class TelemetryItem:ILogItem
    {
        public Dictionary<string, string> Data;
        
        public TelemetryEvents Event;

        public bool SendImmediately;
    }
}
