/*
 * Exercises TelemetryLogger against the store stub and LogStorage on its own. A logged event must
 * reach the server's telemetry folder with its fields escaped and leave no stored entries, and a
 * failed upload must leave the event in the kept file. LogStorage must drop expired entries and
 * settle each sent group separately. The kept file is deleted first so that entries from earlier
 * runs are not counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Castor.Telemetry;
using Xunit;

namespace Tests
{
    public class TelemetryTests
    {
        [Fact]
        public void LoggedEventsAreUploadedAndLeaveTheStorage()
        {
            var telemetry = StoreServer.Telemetry;
            // Files already on the server are noted so that only this test's upload is counted.
            var before = Directory.Exists(telemetry) ? Directory.GetFiles(telemetry) : new string[0];
            File.Delete(Telemetry.KeptFile);
            var logger = new TelemetryLogger();
            // The value mixes quotes and ]]> so the body check below can see how they are escaped.
            logger.Log(new Dictionary<string, string> { { "comment", "a \"quoted\" ]]> value" }, { "model", "test phone" } }, TelemetryEvents.Install, true);

            string[] received = { };
            // Polls up to 100 times at 100 ms until a new file has arrived and the kept file holds
            // no entries. StoredEntries runs only once something has been received, because ||
            // stops while received is still empty.
            for (var i = 0; i < 100 && (received.Length == 0 || StoredEntries(logger) > 0); i++)
            {
                Thread.Sleep(100);
                received = Directory.Exists(telemetry) ? Directory.GetFiles(telemetry).Except(before).ToArray() : received;
            }

            var body = File.ReadAllText(Assert.Single(received));
            Assert.StartsWith("<ClientInstRequest><CID>", body);
            Assert.Contains("<T>Event.Install</T>", body);
            Assert.Contains("{\"Client\":\"WPAssist\", \"Version\":\"", body);
            Assert.Contains("\"comment\":\"a \\\"quoted\\\" ]]\\u003e value\",\"model\":\"test phone\",\"ip\":\"127.0.0.1\"}", body);
            Assert.Equal(0, StoredEntries(logger));
        }

        [Fact]
        public void LoggedEventsAreKeptOnDiskWhenTheUploadFails()
        {
            var port = StoreServer.Port;
            File.Delete(Telemetry.KeptFile);
            // Using a port nobody listens on as the proxy makes the upload fail; the finally
            // restores the server's port so later tests can reach it.
            StoreServer.UseProxy(StoreServer.FreePort());
            try
            {
                var logger = new TelemetryLogger();
                logger.Log(new Dictionary<string, string> { { "clientOs", "test os" } }, TelemetryEvents.Startup, true);
                // Gives the logger time to attempt the upload before Close.
                Thread.Sleep(500);
                logger.Close();
            }
            finally
            {
                StoreServer.UseProxy(port);
            }

            var storage = new LogStorage(Telemetry.KeptFile);
            var entries = storage.RetrieveUnsubmittedEntries(10);
            Assert.Single(entries);
            Assert.Contains("<T>Event.Startup</T>", entries[0].LogContent);
            Assert.Contains("\"clientOs\":\"test os\"", entries[0].LogContent);
        }

        private static int StoredEntries(TelemetryLogger logger)
        {
            // Closes the logger and then counts the entries in the kept file.
            logger.Close();
            return new LogStorage(Telemetry.KeptFile).Count;
        }

        [Fact]
        public void LogStorageDropsExpiredEntriesAndRemovesOnlySentOnes()
        {
            var file = Path.GetTempFileName();
            // The third entry is one hour older than Constants.ExpiredHours.
            File.WriteAllLines(file, new[]
            {
                new LogStorageEntry("<E>first</E>", DateTime.UtcNow).Serialize(),
                new LogStorageEntry("<E>second</E>", DateTime.UtcNow).Serialize(),
                new LogStorageEntry("<E>old</E>", DateTime.UtcNow.AddHours(-Constants.ExpiredHours - 1)).Serialize(),
            });
            var storage = new LogStorage(file);

            // Count is 2, so the old entry was dropped; asking for one entry returns second.
            var sending = storage.RetrieveUnsubmittedEntries(1);
            Assert.Equal("<E>second</E>", Assert.Single(sending).LogContent);
            Assert.Equal(2, storage.Count);

            // A failed send clears IsBeingSent and keeps the entry.
            storage.AfterSent(sending, false);
            Assert.Equal(2, storage.Count);
            Assert.False(sending[0].IsBeingSent);

            // posted as two groups: each result touches only its own group's entries
            var inFlight = storage.RetrieveUnsubmittedEntries(10);
            // inFlight begins with second, as the one-entry retrieval did, then first. Failing the
            // group that holds first frees only first, and second stays marked; succeeding the
            // group that holds second removes it, so only first is left to retrieve.
            storage.AfterSent(inFlight.GetRange(1, 1), false);
            Assert.True(inFlight[0].IsBeingSent);
            storage.AfterSent(inFlight.GetRange(0, 1), true);
            Assert.Equal("<E>first</E>", Assert.Single(storage.RetrieveUnsubmittedEntries(10)).LogContent);
        }
    }
}
