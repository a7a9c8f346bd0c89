/*
 * Holds settings for FileLogger, all fixed at construction except the file-name date format. Two
 * shared instances serve the main app and the reminder service: both keep 15 days of "logs_" files
 * in the same directory and differ only in formatter.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger.Formatters;
using Garlelio.Shared.Logger.Formatters.Base;

namespace Garlelio.Shared.Logger;

public class LoggerConfig
{
    public static readonly LoggerConfig DefaultConfig = new LoggerConfig(15, "logs_", ApplicationFilesPaths.LogDirectoryPath, new GarlelioLogMessageFormatter());
    public static readonly LoggerConfig ReminderServiceConfig = new LoggerConfig(15, "logs_", ApplicationFilesPaths.LogDirectoryPath, new ReminderServiceMessageFormatter());

    public int RetentionDays { get; private set; }

    public Microsoft.Extensions.Logging.LogLevel MinimumLogLevel { get; private set; }

    public string LogFileName { get; private set; }

    public string LogFileDirectoryPath { get; private set; }

    public ILogMessageFormatter MessageFormatter { get; private set; }

    public bool LogsEnabled { get; private set; }

    public bool IsSynchronous { get; private set; }

    /// <summary>
    /// Its length matters as well as its pattern, because FileLogger reads the date back from the
    /// last that many characters of a file name.
    /// </summary>
    public string LogFileNameDateFormat { get; set; }

    /// <summary>
    /// The defaults give an enabled, asynchronous logger that records every level from Trace up and
    /// uses yyyyMMdd in file names.
    /// </summary>
    public LoggerConfig(int retentionDays, string logFileName, string logFileDirectoryPath, ILogMessageFormatter messageFormatter, bool logsEnabled = true, Microsoft.Extensions.Logging.LogLevel minimumLogLevel = Microsoft.Extensions.Logging.LogLevel.Trace, bool isSynchronous = false)
    {
        RetentionDays = retentionDays;
        MinimumLogLevel = minimumLogLevel;
        LogFileName = logFileName;
        LogFileDirectoryPath = logFileDirectoryPath;
        MessageFormatter = messageFormatter;
        LogsEnabled = logsEnabled;
        IsSynchronous = isSynchronous;
        LogFileNameDateFormat = "yyyyMMdd";
    }
}
