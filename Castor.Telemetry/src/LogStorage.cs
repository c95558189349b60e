namespace Castor.Telemetry
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    /// <summary>
    /// One telemetry event and the time it was logged, stored as a single line: the content, "###",
    /// then the timestamp in round-trip form.
    /// </summary>
    public class LogStorageEntry
    {
        private static readonly string[] separator = { "###" };

        /// <summary>
        /// Initializes a new instance of the LogStorageEntry class.
        /// </summary>
        /// <param name="eventXml">
        /// The event XML
        /// </param>
        /// <param name="timeStamp">
        /// The time stamp
        /// </param>
        public LogStorageEntry(string eventXml, DateTime timeStamp)
        {
            LogContent = eventXml;
            LogDateTime = timeStamp;

            IsBeingSent = false;
        }

        /// <summary>
        /// Deseriazlie string to LogStorageEntry
        /// </summary>
        /// <param name="serializedString">
        /// The serialized string
        /// </param>
        /// <returns>
        /// LogStorageEntry after deseriazlie
        /// </returns>
        public static LogStorageEntry Deserialize(string serializedString)
        {
            // The content may itself contain "###", so only the last piece is the time and the
            // rest is joined back with the separator: "a###b###T" gives content "a###b" and time
            // T.
            string[] parts = serializedString.Split(separator, StringSplitOptions.None);
            string logContent = string.Join(separator[0], parts, 0, parts.Length - 1);
            // RoundtripKind keeps the Kind written by the "o" format, so a UTC time saved by
            // Serialize reads back as UTC. A line without "###" is parsed whole as a time and
            // throws.
            DateTime logTime = DateTime.Parse(parts[parts.Length - 1], CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind);

            var logStorageEntry = new LogStorageEntry(logContent, logTime);

            return logStorageEntry;
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsBeingSent
        /// </summary>
        public bool IsBeingSent { get; set; }

        /// <summary>
        /// Gets the log content.
        /// </summary>
        public string LogContent { get; private set; }

        /// <summary>
        /// Gets the log date time.
        /// </summary>
        public DateTime LogDateTime { get; private set; }

        /// <summary>
        /// Serialize LogStorageEntry to string
        /// </summary>
        /// <returns>
        /// serialized string
        /// </returns>
        public string Serialize()
        {
            // The file holds one entry per line, so the content must contain no line break.
            return string.Format("{0}###{1}", LogContent, LogDateTime.ToString("o", CultureInfo.InvariantCulture));
        }
    }

        /// <summary>
    /// Log storage which deals with all telemetry data storage and handling
    /// </summary>
    public class LogStorage
    {
        /// <summary>
        /// The lock is static, so every LogStorage instance serializes on the same lock.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Set once loading ends, whether or not it succeeded; AddEntry, RetrieveUnsubmittedEntries
        /// and FlushToDisk wait for it.
        /// </summary>
        private readonly ManualResetEvent initCompleteEvent = new ManualResetEvent(false);

        private readonly List<LogStorageEntry> inMemoryLog = new List<LogStorageEntry>();

        private readonly string telemetryFilePath;

        /// <summary>
        /// Initializes a new instance of the LogStorage class.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        public LogStorage(string file)
        {
            this.telemetryFilePath = file;

            this.LoadFromDisk();
        }

        /// <summary>
        /// Gets the count of the storage.
        /// </summary>
        public int Count
        {
            get
            {
                return this.inMemoryLog.Count;
            }
        }

        /// <summary>
        /// Add entry to the log storage
        /// </summary>
        /// <param name="entry">
        /// The entry.
        /// </param>
        public void AddEntry(LogStorageEntry entry)
        {
            this.initCompleteEvent.WaitOne();
            // Empty content is dropped and never stored.
            if (entry.LogContent == "")
            {
                return;
            }

            lock (locker)
            {
                this.inMemoryLog.Add(entry);
            }
        }

        /// <summary>
        /// Called after send attempt on the store which has been retrieval before 
        /// </summary>
        /// <param name="sentEntries">
        /// The entries of the group that was posted.
        /// </param>
        /// <param name="sentSuccessfully">
        /// The annotated.
        /// </param>
        public void AfterSent(List<LogStorageEntry> sentEntries, bool sentSuccessfully)
        {
            // Entries are matched by reference, so only the objects handed out by
            // RetrieveUnsubmittedEntries count. Success removes those still marked as being sent;
            // failure clears the mark so the next retrieval picks them up again. Walking backwards
            // keeps the indexes valid while removing.
            lock (locker)
            {
                for (int i = this.inMemoryLog.Count - 1; i >= 0; i--)
                {
                    if (!sentEntries.Contains(inMemoryLog[i]))
                    {
                        continue;
                    }

                    if (sentSuccessfully)
                    {
                        if (inMemoryLog[i].IsBeingSent)
                        {
                            this.inMemoryLog.RemoveAt(i);
                        }
                    }
                    else
                    {
                        inMemoryLog[i].IsBeingSent = false;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve log storages that have not been sent yet.
        /// </summary>
        /// <param name="max">
        /// The max.
        /// </param>
        /// <returns>
        /// Telemetry list that have not been sent.
        /// </returns>
        public List<LogStorageEntry> RetrieveUnsubmittedEntries(int max)
        {
            // Walks newest first, since entries are appended in log order, so with more than max
            // pending the newest are taken. Returned entries are marked as being sent so no other
            // call hands them out until AfterSent. Expired entries are dropped only up to where
            // the loop stops.
            this.initCompleteEvent.WaitOne();
            int hoursOfexpiredLogEntry = Constants.ExpiredHours;

            List<LogStorageEntry> ret = new List<LogStorageEntry>();
            lock (locker)
            {
                int count = 0;
                for (int i = this.inMemoryLog.Count - 1; i >= 0; i--)
                {
                    // LogDateTime must be UTC for this age to be right; an entry
                    // Constants.ExpiredHours old or older is removed unsent.
                    if (DateTime.UtcNow.Subtract(inMemoryLog[i].LogDateTime).TotalHours >= hoursOfexpiredLogEntry)
                    {
                        this.inMemoryLog.RemoveAt(i);
                    }
                    else if (!this.inMemoryLog[i].IsBeingSent)
                    {
                        if (count >= max)
                        {
                            break;
                        }

                        this.inMemoryLog[i].IsBeingSent = true;

                        ret.Add(this.inMemoryLog[i]);
                        count++;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Write memory storages to local file
        /// </summary>
        public void FlushToDisk()
        {
            this.initCompleteEvent.WaitOne();
            try
            {
                // File.Create truncates, so the file ends up holding exactly the in-memory list,
                // including entries marked as being sent; the mark itself is not saved. A failed
                // write is ignored and memory is left as it was.
                using (StreamWriter writer = new StreamWriter(File.Create(this.telemetryFilePath)))
                {
                    lock (locker)
                    {
                        foreach (LogStorageEntry item in this.inMemoryLog)
                        {
                            writer.Write(item.Serialize() + "\r\n");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Load Telemetry from previous log file.
        /// </summary>
        private void LoadFromDisk()
        {
            try
            {
                // A missing file or a bad line ends loading without an error; lines read before
                // the bad one are kept.
                string[] logs = File.ReadAllLines(this.telemetryFilePath);
                foreach (string log in logs)
                {
                    inMemoryLog.Add(LogStorageEntry.Deserialize(log));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Set in finally so that callers waiting on it are not left blocked after a failed
                // load.
                if (initCompleteEvent != null)
                {
                    initCompleteEvent.Set();
                }
            }
        }
    }
}
