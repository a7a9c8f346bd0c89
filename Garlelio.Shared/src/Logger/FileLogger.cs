/*
 * Writes formatted log entries to one text file per day. Each entry is written either on the
 * calling thread or through a bounded queue that a background task, started in the constructor,
 * drains. The LoggerConfig set through ConfigureLogger supplies the directory, file prefix, date
 * format, formatter, minimum level and sync mode; until one is set, entries are dropped. Both
 * paths end in WriteLog, and files older than the retention period are deleted when a config is
 * applied.
 */
using System.Collections.Concurrent;
using System.Globalization;

namespace Garlelio.Shared.Logger;

public class FileLogger : ICustomLogger, IDisposable
{
    /// <summary>
    /// Holds at most 10000 pending entries; when it is full, Add blocks the caller until the
    /// background task has written some.
    /// </summary>
    private readonly BlockingCollection<string> _logQueue = new(10000);
    private readonly Task _processorTask;
    private LoggerConfig _currentConfig;
    /// <summary>
    /// Static, so every FileLogger instance serializes its file appends through the same lock,
    /// whether an entry comes from the queue or from a synchronous call.
    /// </summary>
    private static readonly Lock _writeLogLockObject = new();
    private bool _isDisposed;

    public FileLogger()
    {
        _processorTask = Task.Run(ProcessLogQueue);
    }

    public FileLogger(LoggerConfig config) : this()
    {
        ConfigureLogger(config);
    }

    public void ConfigureLogger(LoggerConfig config)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        _currentConfig = config;

        // A disabled config is stored without validating the name or directory and without
        // removing old files.
        if (!_currentConfig.LogsEnabled)
        {
            return;
        }

        ArgumentException.ThrowIfNullOrWhiteSpace(config?.LogFileName, nameof(config.LogFileName));
        ArgumentException.ThrowIfNullOrWhiteSpace(config?.LogFileDirectoryPath, nameof(config.LogFileDirectoryPath));

        if (!Directory.Exists(config.LogFileDirectoryPath))
        {
            Directory.CreateDirectory(config.LogFileDirectoryPath);
        }

        RemoveOldFiles(_currentConfig);
    }

    public void AddCritical(Exception ex, string message = null)
    {
        AddToLog(ex, message, Microsoft.Extensions.Logging.LogLevel.Critical);
    }

    public void AddError(Exception ex, string message = null)
    {
        AddToLog(ex, message, Microsoft.Extensions.Logging.LogLevel.Error);
    }

    public void AddWarning(string warning)
    {
        AddToLog(null, warning, Microsoft.Extensions.Logging.LogLevel.Warning);
    }

    public void AddInfo(string info)
    {
        AddToLog(null, info, Microsoft.Extensions.Logging.LogLevel.Information);
    }

    public void AddDebug(string debugInfo)
    {
        AddToLog(null, debugInfo, Microsoft.Extensions.Logging.LogLevel.Debug);
    }

    public void AddTrace(string trace)
    {
        AddToLog(null, trace, Microsoft.Extensions.Logging.LogLevel.Trace);
    }

    public void AddToLog(Exception? exception, string? message, Microsoft.Extensions.Logging.LogLevel logLevel)
    {
        if (_isDisposed)
        {
            return;
        }

        // Entries are dropped when there is no config or formatter, when logging is disabled, or
        // when the level is below the minimum; with the default minimum of Trace, every level
        // passes.
        if (_currentConfig?.MessageFormatter == null || !_currentConfig.LogsEnabled || logLevel < _currentConfig.MinimumLogLevel)
        {
            return;
        }

        if (!Directory.Exists(_currentConfig.LogFileDirectoryPath))
        {
            Directory.CreateDirectory(_currentConfig.LogFileDirectoryPath);
        }

        // Formatting happens here with the caller's time, so a queued entry keeps the time it was
        // logged, while the file it goes to is chosen later in WriteLog.
        string logEntry = _currentConfig.MessageFormatter.Format(message, exception, logLevel, DateTime.Now);

        if (_currentConfig.IsSynchronous)
        {
            WriteLog(logEntry);
        }
        else
        {
            try
            {
                _logQueue.Add(logEntry);
            }
            catch (InvalidOperationException)
            {
                // The logger was disposed concurrently; the entry is dropped.
            }
        }
    }

    private void ProcessLogQueue()
    {
        foreach (var logEntry in _logQueue.GetConsumingEnumerable())
        {
            WriteLog(logEntry);
        }
    }

    private void WriteLog(string logEntry)
    {
        using (_writeLogLockObject.EnterScope())
        {
            try
            {
                // The path is rebuilt from the current config and clock on each write, so a new
                // day starts a new file, and entries still queued after a reconfiguration go to
                // the new path; IO failures are swallowed and the entry is lost.
                File.AppendAllText(GetFullLogPathForDate(_currentConfig, DateTime.Now), logEntry + Environment.NewLine);
            }
            catch
            { }
        }
    }

    // -------------
    // Static methods
    // -------------

    public static void RemoveOldFiles(LoggerConfig config)
    {
        if (config == null || string.IsNullOrWhiteSpace(config?.LogFileDirectoryPath))
        {
            return;
        }

        try
        {
            if (!Directory.Exists(config.LogFileDirectoryPath))
            {
                return;
            }

            // With 15 retention days, a file dated 16 days ago is removed and one dated exactly 15
            // days ago is kept, because only dates strictly before the border count.
            DateTime borderDate = DateTime.Now.Date.AddDays(-config.RetentionDays);

            var filesToRemove = new List<string>();

            foreach (string file in Directory.GetFiles(config.LogFileDirectoryPath))
            {
                DateTime? logFileDate = GetDateFromLogFilePath(config, file);

                if (logFileDate != null && logFileDate.Value.Date < borderDate.Date)
                {
                    filesToRemove.Add(file);
                }
            }

            foreach (string fileToRemove in filesToRemove)
            {
                if (File.Exists(fileToRemove))
                {
                    File.Delete(fileToRemove);
                }
            }
        }
        catch
        { }
    }

    public static string GetFullLogPathForDate(LoggerConfig config, DateTime date)
    {
        if (config == null)
        {
            return string.Empty;
        }

        // With the default config the name is "logs_", then the date as yyyyMMdd in invariant
        // digits, then ".txt".
        var logFileName = config.LogFileName + date.ToString(config.LogFileNameDateFormat, CultureInfo.InvariantCulture) + ".txt";
        return Path.Combine(config.LogFileDirectoryPath, logFileName);
    }

    public static DateTime? GetDateFromLogFileName(LoggerConfig config, string logFileName)
    {
        try
        {
            // The date is taken from the last N characters, where N is the length of the format
            // string; this suits fixed-width formats such as yyyyMMdd, and a name shorter than the
            // format throws and yields null.
            var logFileDateStr = logFileName.Substring(logFileName.Length - config.LogFileNameDateFormat.Length);
            var parsedLogEntryDate = DateTime.ParseExact(logFileDateStr, config.LogFileNameDateFormat, CultureInfo.InvariantCulture);
            return parsedLogEntryDate.Date;
        }
        catch
        {
            return null;
        }
    }

    public static DateTime? GetDateFromLogFilePath(LoggerConfig config, string logFileFullPath)
    {
        try
        {
            var logFileName = Path.GetFileNameWithoutExtension(logFileFullPath);
            return GetDateFromLogFileName(config, logFileName);
        }
        catch
        {
            return null;
        }
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        // CompleteAdding lets the consuming loop end once the remaining entries are written, and
        // Wait gives it at most three seconds before the queue is disposed.
        _logQueue.CompleteAdding();

        try
        {
            _processorTask.Wait(TimeSpan.FromSeconds(3));
        }
        catch (Exception) { }

        _logQueue.Dispose();

        _isDisposed = true;
    }
}
