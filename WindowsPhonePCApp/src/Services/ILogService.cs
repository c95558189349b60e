/*
 * Declares logging at six levels. Each level takes either an exception or a composite format
 * string with arguments. It also declares telemetry events that carry up to three key-value pairs
 * or a dictionary, and Start and Shutdown.
 */
using System;
using System.Collections.Generic;
using Castor.Telemetry;

namespace WindowsPhonePCApp.Services
{
    public interface ILogService
    {
        void Trace(Exception exception);
        void Trace(string format, params object[] args);
        void Info(Exception exception);
        void Info(string format, params object[] args);
        void Debug(Exception exception);
        void Debug(string format, params object[] args);
        void Warn(Exception exception);
        void Warn(string format, params object[] args);
        void Error(Exception exception);
        void Error(string format, params object[] args);
        void Fatal(Exception exception);
        void Fatal(string format, params object[] args);

        void TelemetryLog(TelemetryEvents eventName);
        void TelemetryLog(string key, string value, TelemetryEvents eventName);
        void TelemetryLog(string key1, string value1, string key2, string value2, TelemetryEvents eventName);
        void TelemetryLog(string key1, string value1, string key2, string value2, string key3, string value3, TelemetryEvents eventName);
        void TelemetryLog(Dictionary<string, string> data, TelemetryEvents eventName);
        /// <summary>
        /// sendImmediately is a flag that only this overload takes.
        /// </summary>
        void TelemetryLog(Dictionary<string, string> data, TelemetryEvents eventName, bool sendImmediately);

        /// <summary>
        /// The test host calls Start once the services are registered and calls Shutdown when it is
        /// disposed.
        /// </summary>
        void Start();
        void Shutdown();
    }
}
