/*
 * Uses the same layout as the main formatter, except that the version tag reads ReminderService_v
 * plus the version; LoggerConfig gives this formatter the same directory and file prefix as the
 * default config, so the tag marks which entries come from it.
 */
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger.Formatters.Base;

namespace Garlelio.Shared.Logger.Formatters;

public class ReminderServiceMessageFormatter : ILogMessageFormatter
{
    public string Format(string message, Exception exception, Microsoft.Extensions.Logging.LogLevel logLevel, DateTime date)
    {
        if (exception == null)
        {
            return $"[{date.ToString("dd.MM.yyyy HH:mm:ss.fff z", System.Globalization.CultureInfo.InvariantCulture)}] [ReminderService_v{ApplicationConstants.AppVersion}] [{logLevel.GetLogLevelAbbreviation()}] {message}";
        }

        return $"[{date.ToString("dd.MM.yyyy HH:mm:ss.fff z", System.Globalization.CultureInfo.InvariantCulture)}] [ReminderService_v{ApplicationConstants.AppVersion}] [{logLevel.GetLogLevelAbbreviation()}] {message}{Environment.NewLine}{exception}";
    }
}
