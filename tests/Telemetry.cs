using System;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// Finds telemetry: uploaded to the stand-in server, or kept in the telemetry file.
    /// </summary>
    public static class Telemetry
    {
        /// <summary>
        /// Where TelemetryLogger keeps the events it has not uploaded.
        /// </summary>
        public static readonly string KeptFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "telemetry.xml");

        /// <summary>
        /// True only when one event, cut at "&lt;E&gt;", holds every text; texts spread across
        /// events do not match. With no texts, any existing file matches.
        /// </summary>
        public static bool Seen(params string[] texts)
        {
            var files = Directory.GetFiles(StoreServer.Telemetry).Concat(File.Exists(KeptFile) ? new[] { KeptFile } : new string[0]);
            return files.Any(f => File.ReadAllText(f).Split(new[] { "<E>" }, StringSplitOptions.None).Any(e => texts.All(e.Contains)));
        }
    }
}
