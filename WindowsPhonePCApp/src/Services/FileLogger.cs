using System;
using System.Globalization;
using System.IO;
using Castor.Telemetry;

namespace WindowsPhonePCApp.Services
{
    public enum LogLevel { Trace, Debug, Info, Warn, Error, Fatal }

    /// <summary>
    /// A message for the log file.
    /// </summary>
    public class FileLogItem : ILogItem
    {
        public LogLevel LogLevel { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Wakes the log queue when the log service shuts down.
    /// </summary>
    public class ClosingLogItem : ILogItem
    {
    }

    /// <summary>
    /// Writes log messages as lines of the application's log file.
    /// </summary>
    public class FileLogger
    {
        public const string LogFileName = "WPAssist.log";
        private readonly string logFilePath;

        private FileLogger(string logFilePath)
        {
            this.logFilePath = logFilePath;
        }

        /// <summary>
        /// The log file lives in the application's settings directory.
        /// </summary>
        public static FileLogger Create()
        {
            return new FileLogger(Path.Combine(SettingHelper.SettingsDirectoryForApplication(true), LogFileName));
        }

        public void Log(LogLevel logLevel, string message)
        {
            // Every call opens, appends and closes the file. Each line holds a round-trip local
            // timestamp, the level name and the message.
            File.AppendAllText(logFilePath, string.Format(CultureInfo.InvariantCulture, "{0:o} {1} {2}{3}", DateTime.Now, logLevel, message, Environment.NewLine));
        }
    }
}
