namespace Castor.Telemetry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Web;

    /// <summary>
    /// Stores telemetry events in telemetry.xml in the user's application data folder and posts
    /// them in groups to Constants.HostUrl.
    /// </summary>
    public class TelemetryLogger
    {
        private readonly HttpPostHelper httpPostHelper;

        private readonly LogStorage logDataStorage;

        private readonly AutoResetEvent submitOneLogCompleteEvent;

        private string ip;

        private List<LogStorageEntry> entriesBeingSent;

        /// <summary>
        /// Starts far in the past so that the first Log call always submits.
        /// </summary>
        private DateTime lastSent = new DateTime(1970,1,1);

        /// <summary>
        /// Initializes a new instance of the TelemetryLogger class.
        /// </summary>
        public TelemetryLogger()
        {
            this.submitOneLogCompleteEvent = new AutoResetEvent(false);
            this.httpPostHelper = new HttpPostHelper();

            // file path
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var telemetryfilePath = Path.Combine(appDataFolder, "telemetry.xml");
            this.logDataStorage = new LogStorage(telemetryfilePath);
            this.httpPostHelper.PostDataComplete += HttpPostHelperPostDataComplete;
        }

        /// <summary>
        /// Gets the requester IP address to track locations
        /// </summary>
        private string Ip
        {
            get
            {
                // Fetched once with a blocking request. If it fails, ip stays unset and the next
                // event tries again.
                if (string.IsNullOrEmpty(ip))
                {
                    try
                    {
                        WebRequest request = WebRequest.Create(Constants.IpQueryUrl);
                        using (WebResponse response = request.GetResponse())
                        {
                            using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                            {
                                // The whole response body is taken as the address.
                                ip = stream.ReadToEnd();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return ip;
            }
        }

        /// <summary>
        /// Post log on the client/server callstacks and crash
        /// </summary>
        /// <param name="data">
        /// Key-value pair
        /// </param>
        /// <param name="telemetryEvent">
        /// telemetry event type
        /// </param>
        /// <param name="submitImmediately">
        /// indicates if the log should be submitted soon
        /// </param>
        public void Log(Dictionary<string, string> data, TelemetryEvents telemetryEvent, bool submitImmediately)
        {
            // Building the payload can block on the first ip lookup.
            string eventXml = this.CreateEventXmlPayload(telemetryEvent, data);
            DateTime logTime = DateTime.UtcNow;
            this.logDataStorage.AddEntry(new LogStorageEntry(eventXml, logTime));

            // Send all the log w/i 24 hrs to make sure all logs are timely uploaded even when the user does not close the app gracefully.
            if (lastSent.AddDays(1) <= logTime)
            {
                // No more than a day passes between submissions: the first event a day or more
                // after the last submission forces one.
                submitImmediately = true;
            }

            // Also submits once the store holds a full batch of EventsPerSubmit * SubmitsPerLog
            // entries; 10 and 5 would give 50.
            if (submitImmediately || (this.logDataStorage.Count >= Constants.EventsPerSubmit * Constants.SubmitsPerLog))
            {
                // Runs on the caller's thread and blocks until every group's post has completed.
                this.SubmitPendingLogs();
                // Moves forward even when posts failed; failed entries stay stored for a later
                // submit.
                lastSent = logTime;
            }
        }

        /// <summary>
        /// Close the log
        /// </summary>
        public void Close()
        {
            this.logDataStorage.FlushToDisk();
        }

        /// <summary>
        /// Submit pending log when log count get to a certain limit or on close.
        /// </summary>
        private void SubmitPendingLogs()
        {
            // Entries come back newest first, so each group is in reverse log order.
            int max = Constants.EventsPerSubmit * Constants.SubmitsPerLog;
            List<LogStorageEntry> toBeSubmittedLogContents = this.logDataStorage.RetrieveUnsubmittedEntries(max);

            int count = 0;
            int submitted = 0;
            StringBuilder group = new StringBuilder();
            foreach (LogStorageEntry entry in toBeSubmittedLogContents)
            {
                group.Append(entry.LogContent);
                count++;

                // Group in 10 events in case the message is too large to submit
                if (count == Constants.EventsPerSubmit)
                {
                    // GetRange(submitted, count) is exactly the entries appended into this group,
                    // which AfterSent then removes or releases. With 10 per group and 23 entries
                    // the groups are 0-9, 10-19, then 20-22 after the loop.
                    this.Submit(group.ToString(), toBeSubmittedLogContents.GetRange(submitted, count));
                    group.Remove(0, group.Length);
                    submitted += count;
                    count = 0;
                    // Waits for this post to complete before starting the next, because
                    // entriesBeingSent holds one group at a time and would be overwritten before
                    // the callback reads it.
                    this.submitOneLogCompleteEvent.WaitOne();
                }
            }

            // See if there are anything not been sent
            if ((group.ToString()).Length > 0)
            {
                // AddEntry never stores empty content, so a non-empty group means leftover entries
                // remain.
                this.Submit(group.ToString(), toBeSubmittedLogContents.GetRange(submitted, count));
                this.submitOneLogCompleteEvent.WaitOne();
            }
        }

        /// <summary>
        /// Submit log to server
        /// </summary>
        /// <param name="logContent">
        /// The log content to be submitted
        /// </param>
        /// <param name="entries">
        /// The entries whose content it is
        /// </param>
        private void Submit(string logContent, List<LogStorageEntry> entries)
        {
            string payload = this.CreateGroupXmlPayload(logContent);
            // Must be set before BeginPost, since the completion callback can run before BeginPost
            // returns.
            this.entriesBeingSent = entries;

            this.httpPostHelper.BeginPost(Constants.HostUrl, payload);
        }

        /// <summary>
        /// call back when log is sent completely to server
        /// </summary>
        /// <param name="isSuccess">
        /// is sent successfully
        /// </param>
        /// <param name="errorMsg">
        /// error message
        /// </param>
        private void HttpPostHelperPostDataComplete(bool isSuccess, string errorMsg)
        {
            // Runs on the thread that finished the post; settles the group in storage, then lets
            // SubmitPendingLogs carry on.
            this.logDataStorage.AfterSent(this.entriesBeingSent, isSuccess);
            this.submitOneLogCompleteEvent.Set();
        }

        /// <summary>
        /// Get current timestamp 
        /// </summary>
        /// <returns>
        /// string of timestamp in seconds.
        /// </returns>
        private static string GetCurrentTimeStamp()
        {
            // Whole seconds since the Unix epoch, truncated: 1.9 seconds past it gives "1".
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// Group log event content
        /// </summary>
        /// <param name="events">
        /// The events in string content
        /// </param>
        /// <returns>
        /// The group xml message payload
        /// </returns>
        private string CreateGroupXmlPayload(string events)
        {
            // The same seconds value fills both {1} slots; events is the concatenated event
            // elements.
            return string.Format(
                @"<ClientInstRequest><CID>{0}</CID><STS>{1}</STS><Group><M><TS>{1}</TS></M>{2}</Group></ClientInstRequest>",
                HardwareIdHelper.GetId(),
                GetCurrentTimeStamp(),
                events);
        }

        /// <summary>
        /// Generate event Xml payload
        /// </summary>
        /// <param name="telemetryEvents">
        /// The event type
        /// </param>
        /// <param name="eventDataDict">
        /// The event data dictionary
        /// </param>
        /// <returns>
        /// Event XML Payload
        /// </returns>
        private string CreateEventXmlPayload(TelemetryEvents telemetryEvents, Dictionary<string, string> eventDataDict)
        {
            // The D element holds a JSON object: client, version, each data pair, then ip. Keys
            // are written unescaped, while values have Environment.NewLine removed and are then
            // JSON-escaped.
            StringBuilder sb =
                new StringBuilder(
                    string.Format(
                        "{{\"Client\":\"{0}\", \"Version\":\"{1}\",",
                        Constants.TelemetryClientName,
                        Assembly.GetExecutingAssembly().GetName().Version));

            foreach (var keyValue in eventDataDict)
            {
                var value = keyValue.Value ?? string.Empty;
                sb.Append(string.Format("\"{0}\":\"{1}\",", keyValue.Key, HttpUtility.JavaScriptStringEncode(value.Replace(Environment.NewLine, ""))));
            }

            sb.Append(string.Format("\"ip\":\"{0}\",", HttpUtility.JavaScriptStringEncode(this.Ip)));
            string body = sb.ToString();
            // Every pair ends with a comma, and the trailing one is trimmed before the brace
            // closes, giving {"Client":"x", "Version":"1.0","ip":"y"}.
            body = body.TrimEnd(',');
            body += "}";

            // The JSON sits in CDATA so its quotes and braces need no XML escaping; the type is
            // "Event." followed by the enum name.
            string eventPayload = string.Format(
                @"<E><T>{0}</T><TS>{1}</TS><D><![CDATA[{2}]]></D></E>",
                "Event." + telemetryEvents,
                GetCurrentTimeStamp(),
                body);
            return eventPayload;
        }
    }
}
