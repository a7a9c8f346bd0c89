/*
 * Routes NetSparkle's log output into a separate file logger that writes "app_update_logs_" files
 * in the application log directory.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Logger.Formatters;
using Microsoft.Extensions.Logging;
using NetSparkleUpdater.Interfaces;

namespace RenraNix.Handlers {
    public class AppUpdateLogger : NetSparkleUpdater.Interfaces.ILogger {
        private readonly FileLogger _logger;

        public AppUpdateLogger() {
            _logger = new FileLogger();
            _logger.ConfigureLogger(new LoggerConfig(20, "app_update_logs_",
                ApplicationFilesPaths.LogDirectoryPath,
                new AppUpdaterLogMessageFormatter(), true, LogLevel.Trace, false));
        }

        /// <summary>
        /// Fills NetSparkle's composite format message with its arguments and writes it at
        /// Information level.
        /// </summary>
        public void PrintMessage(string message, params object[] arguments) {
            _logger.AddToLog(null, string.Format(message, arguments), LogLevel.Information);
        }
    }
}
