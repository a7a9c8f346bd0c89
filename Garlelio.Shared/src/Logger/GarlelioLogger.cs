/*
 * Static logging entry point with two independent paths. The AddToLog overloads write straight to
 * ApplicationFilesPaths.LogFile under a lock, honoring EnableLogs and, for Trace entries, the
 * traceLogs app setting. The AddCritical through AddTrace methods forward to the ICustomLogger
 * installed by ConfigureLogger and do nothing while none is installed. MeasurePerformance times an
 * action and records the result through the direct path.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Garlelio.Shared.Helpers;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared.Logger
{
    public static class GarlelioLogger
    {
        private static ICustomLogger? _customLogger;
        private static readonly object _lockObject = new object();
        private static readonly object _measurePerformanceLockObject = new object();

        public static bool EnableLogs { get; set; } = true;

        public static void AddToLog(string message, LogLevel logLevel = LogLevel.Error, string additionalInfo = "")
        {
            lock (_lockObject)
            {
                try
                {
                    if (!EnableLogs)
                        return;

                    // Trace entries are written only when the traceLogs app setting parses as
                    // true; other levels ignore this setting.
                    if (logLevel == LogLevel.Trace && !AreTraceLogsEnabled())
                        return;

                    // The file is opened and closed for every entry; the lock keeps concurrent
                    // callers from clashing on it, and any write failure is swallowed by the catch
                    // below.
                    using (var sw = new StreamWriter(ApplicationFilesPaths.LogFile, append: true))
                    {
                        sw.WriteLine(
                            $"[{DateTime.Now.ToString(CultureInfo.InvariantCulture)}] - [RenraNix {ApplicationConstants.AppVersion}] - [{logLevel.ToString().ToUpper()}]: {message}");

                        if (!string.IsNullOrEmpty(additionalInfo))
                            sw.WriteLine("Additional info: " + additionalInfo);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static void AddToLog(Exception exception, LogLevel logLevel = LogLevel.Error, string additionalInfo = "")
        {
            // A null exception becomes a null message, which still writes a line with empty text.
            AddToLog(exception?.ToString(), logLevel, additionalInfo);
        }
        
        /// <summary>
        /// Synchronized logger that STOPS THE APP FOR THE EXECUTION TIME OF THE ACTION.
        /// Make sure to use this only for measuring performance
        /// </summary>
        /// <param name="action">Action</param>
        /// <param name="actionName">Name of the action, which is displayed in the log</param>
        public static void MeasurePerformance(Action action, string actionName)
        {
            lock (_measurePerformanceLockObject)
            {
                var start = DateTime.Now;

                try
                {
                    action();
                }
                finally
                {
                    // Runs in finally, so the time is logged even when the action throws, and the
                    // exception still propagates; it uses Error, so the Trace filter never
                    // suppresses it.
                    AddToLog($"{actionName} took {(DateTime.Now - start).TotalMilliseconds} MS", LogLevel.Error, string.Empty);
                }
            }
        }

        private static bool AreTraceLogsEnabled()
        {
            try
            {
                // A missing setting, a value that is not a bool, or a failure reading the
                // configuration all mean that trace logs are off.
                return bool.TryParse(ConfigurationManager.AppSettings["traceLogs"], out var enableTraceLogs)
                    && enableTraceLogs;
            }
            catch
            {
                return false;
            }
        }


        public static void ConfigureLogger(ICustomLogger customLogger)
        {
            // The previous logger is disposed before the new one is installed; for a FileLogger
            // this may wait up to three seconds for its queue to drain.
            _customLogger?.Dispose();
            _customLogger = null;
            _customLogger = customLogger;
        }

        public static void AddCritical(Exception ex, string? message = null)
        {
            _customLogger?.AddCritical(ex, message);
        }

        public static void AddError(Exception ex = null, string? message = null)
        {
            _customLogger?.AddError(ex, message);
        }

        public static void AddWarning(string warning)
        {
            _customLogger?.AddWarning(warning);
        }

        public static void AddInfo(string info)
        {
            _customLogger?.AddInfo(info);
        }

        public static void AddDebug(string debugInfo)
        {
            _customLogger?.AddDebug(debugInfo);
        }

        public static void AddTrace(string trace)
        {
            _customLogger?.AddTrace(trace);
        }
    }
}
