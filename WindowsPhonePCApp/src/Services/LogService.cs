/*
 * Funnels file log messages and telemetry events through one bounded queue of 500 items, which a
 * single background task drains. The level methods format a message and enqueue it for the file
 * logger, and the Warn, Error and Fatal levels also enqueue an immediate Crash telemetry event.
 * The TelemetryLog overloads build a key/value dictionary and enqueue it. Start must run before
 * Shutdown for the queue to be drained. Shutdown raises the closing flag, enqueues a marker item
 * and waits up to two seconds for the worker to close the telemetry logger.
 */
using System;
using System.Threading;
using Castor.Telemetry;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services {
	public class LogService : ILogService {
		private const int MaxLogCacheCount = 500;
		private ConcurrentBlockingCircularQueue<ILogItem> concurrentCircularQueue;
		private readonly TelemetryLogger telemetryLogger;
		private readonly FileLogger fileLogger;
		/// <summary>
		/// Set by the worker once it leaves its loop, whether normally or through an exception, so
		/// Shutdown can stop waiting.
		/// </summary>
		private readonly AutoResetEvent telemetryCompleteEvent = new AutoResetEvent(false);
		private bool closing;

		public LogService() {
			this.concurrentCircularQueue = new ConcurrentBlockingCircularQueue<ILogItem>(MaxLogCacheCount);
			this.telemetryLogger = new TelemetryLogger();
			this.fileLogger = FileLogger.Create();
		}

		public void Trace(Exception exception) {
			Argument.Check(() => exception).IsNotNull();
			// The exception text is escaped because Log passes it through string.Format with no
			// arguments, and an unescaped brace in a message or stack trace would otherwise make
			// Format throw.
			Log(LogLevel.Trace, EscapeFormat(exception.ToString()));
		}

		public void Trace(string format, params object[] args) {
			Argument.Check(() => format).IsNotNullOrEmpty();

			Log(LogLevel.Trace, format, args);
		}

		public void Info(Exception exception) {
			Argument.Check(() => exception).IsNotNull();
			Log(LogLevel.Info, EscapeFormat(exception.ToString()));
		}

		public void Info(string format, params object[] args) {
			Argument.Check(() => format).IsNotNullOrEmpty();

			Log(LogLevel.Info, format, args);
		}

		public void Debug(Exception exception) {
			Argument.Check(() => exception).IsNotNull();
			Log(LogLevel.Debug, EscapeFormat(exception.ToString()));
		}

		public void Debug(string format, params object[] args) {
			Argument.Check(() => format).IsNotNullOrEmpty();

			Log(LogLevel.Debug, format, args);
		}

		public void Warn(Exception exception) {
			Argument.Check(() => exception).IsNotNull();
			Log(LogLevel.Warn, EscapeFormat(exception.ToString()));
		}

		public void Warn(string format, params object[] args) {
			Argument.Check(() => format).IsNotNullOrEmpty();

			Log(LogLevel.Warn, format, args);
		}

		public void Error(Exception exception) {
			Argument.Check(() => exception).IsNotNull();
			Log(LogLevel.Error, EscapeFormat(exception.ToString()));
		}

		public void Error(string format, params object[] args) {
			Argument.Check(() => format).IsNotNullOrEmpty();

			Log(LogLevel.Error, format, args);
		}

		public void Fatal(Exception exception) {
			Argument.Check(() => exception).IsNotNull();
			Log(LogLevel.Fatal, EscapeFormat(exception.ToString()));
		}

		public void Fatal(string format, params object[] args) {
			Argument.Check(() => format).IsNotNullOrEmpty();

			Log(LogLevel.Fatal, format, args);
		}

		public void TelemetryLog(TelemetryEvents eventName) {
			var data = new System.Collections.Generic.Dictionary<string, string>();
			this.TelemetryLog(data, eventName);
		}

		public void TelemetryLog(string key, string value, 
			TelemetryEvents eventName) {
			var data = new System.Collections.Generic.Dictionary<string, string>();
			// Dictionary.Add throws on a null key, and in the overloads below it also throws if
			// two keys are equal.
			data.Add(key, value);
			this.TelemetryLog(data, eventName);
		}

		public void TelemetryLog(string key1, string value1, string key2, string value2, 
			TelemetryEvents eventName) {
			var data = new System.Collections.Generic.Dictionary<string, string>();
			data.Add(key1, value1);
			data.Add(key2, value2);
			this.TelemetryLog(data, eventName);
		}

		public void TelemetryLog(string key1, string value1, string key2, string value2, 
			string key3, string value3, TelemetryEvents eventName) {
			var data = new System.Collections.Generic.Dictionary<string, string>();
			data.Add(key1, value1);
			data.Add(key2, value2);
			data.Add(key3, value3);
			this.TelemetryLog(data, eventName);
		}

		public void TelemetryLog(System.Collections.Generic.Dictionary<string, string> data, 
			TelemetryEvents eventName) {
			this.TelemetryLog(data, eventName, false);
		}

		public void TelemetryLog(System.Collections.Generic.Dictionary<string, string> data, 
			TelemetryEvents eventName, bool sendImmediately) {
			// The item is only queued here; the worker started by Start hands it to the telemetry
			// logger later.
			TelemetryItem item = new TelemetryItem() { Data = data, Event = eventName, SendImmediately = sendImmediately };
			this.concurrentCircularQueue.Enqueue(item);
		}

		#region Lifecycle

		public void Start() {
			System.Threading.Tasks.Task.Factory.StartNew(() => {
				try {
					// The flag is checked only between items, so after Shutdown sets it the worker
					// finishes the current item and stops, and anything still queued is not
					// written.
					while(!this.closing) {
						// A failure on one item is swallowed, so a bad message cannot end the
						// worker loop.
						try {
							ILogItem logItem = this.concurrentCircularQueue.Dequeue();
							// Items of any other type, such as the marker from Shutdown, are
							// dequeued and dropped.
							if ((logItem is FileLogItem)) {
								FileLogItem fileItem = (FileLogItem)logItem;
								this.fileLogger.Log(fileItem.LogLevel, fileItem.Message);
							} else if((logItem is TelemetryItem)) {
								TelemetryItem telemetryItem = (TelemetryItem)logItem;
								this.telemetryLogger.Log(telemetryItem.Data, telemetryItem.Event, telemetryItem.SendImmediately);
							}
						} catch {

						}
					}
					// This runs once the loop exits, and the finally below signals completion even
					// if it throws.
					this.telemetryLogger.Close();
				} finally {
					this.telemetryCompleteEvent.Set();
				}
			});
		}

		public void Shutdown() {
			this.closing = true;
			// Gives the worker one more item to dequeue, so it comes round to re-check the closing
			// flag.
			this.concurrentCircularQueue.Enqueue(new ClosingLogItem());
			// Waits at most 2000 ms, so if Start was never called or the worker is slow, Shutdown
			// returns without the telemetry logger having been closed.
			this.telemetryCompleteEvent.WaitOne(2000);
		}

		private void Log(LogLevel logLevel, string format, params object[] args) {
			var message = string.Format(format, args);
			FileLogItem logItem = new FileLogItem() { LogLevel = logLevel, Message = message };
			this.concurrentCircularQueue.Enqueue(logItem);
			// Warn and the levels after it in LogLevel's order are also sent at once as a Crash
			// telemetry event, carrying the same formatted text under the key exception.
			if (logLevel >= LogLevel.Warn) {
				var data = new System.Collections.Generic.Dictionary<string, string>();
				data.Add("exception", string.Format(format, args));
				this.TelemetryLog(data, TelemetryEvents.Crash, true);
			}
		}

		private static string EscapeFormat(string text) {
			// For example "{0}" becomes "{{0}}", which string.Format then prints back as the
			// literal "{0}".
			return text.Replace("{", "{{").Replace("}", "}}");
		}

		#endregion
	}
}
