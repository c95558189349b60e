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
        public static bool Seen(params string[] texts)
        {
            var kept = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "telemetry.xml");
            var files = Directory.GetFiles(StoreServer.Telemetry).Concat(File.Exists(kept) ? new[] { kept } : new string[0]);
            return files.Any(f => File.ReadAllText(f).Split(new[] { "<E>" }, StringSplitOptions.None).Any(e => texts.All(e.Contains)));
        }
    }
}
