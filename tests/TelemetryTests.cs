using System;
using System.Collections.Generic;
using System.IO;
using Castor.Telemetry;
using Xunit;

namespace Tests
{
    public class TelemetryTests
    {
        private static readonly string TelemetryFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "telemetry.xml");

        [Fact]
        public void LoggedEventsAreKeptOnDiskWhenTheUploadFails()
        {
            File.Delete(TelemetryFile);
            var logger = new TelemetryLogger();
            logger.Log(new Dictionary<string, string> { { "clientOs", "test os" } }, TelemetryEvents.Startup, true);
            logger.Close();

            var storage = new LogStorage(TelemetryFile);
            var entries = storage.RetrieveUnsubmittedEntries(10);
            Assert.Single(entries);
            Assert.Contains("<T>Event.Startup</T>", entries[0].LogContent);
            Assert.Contains("\"clientOs\":\"test os\"", entries[0].LogContent);
        }

        [Fact]
        public void LogStorageDropsExpiredEntriesAndRemovesOnlySentOnes()
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                new LogStorageEntry("<E>first</E>", DateTime.UtcNow).Serialize(),
                new LogStorageEntry("<E>second</E>", DateTime.UtcNow).Serialize(),
                new LogStorageEntry("<E>old</E>", DateTime.UtcNow.AddHours(-Constants.ExpiredHours - 1)).Serialize(),
            });
            var storage = new LogStorage(file);

            var sending = storage.RetrieveUnsubmittedEntries(1);
            Assert.Equal("<E>second</E>", Assert.Single(sending).LogContent);
            Assert.Equal(2, storage.Count);

            storage.AfterSent(false);
            Assert.Equal(2, storage.Count);
            Assert.False(sending[0].IsBeingSent);

            storage.RetrieveUnsubmittedEntries(1);
            storage.AfterSent(true);
            Assert.Equal("<E>first</E>", Assert.Single(storage.RetrieveUnsubmittedEntries(10)).LogContent);
        }
    }
}
