/*
 * Formats a log line as a bracketed invariant-culture timestamp with milliseconds and the UTC hour
 * offset, then the app version, then the message; the log level is not shown, and an exception's
 * text follows on a new line.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger.Formatters.Base;

namespace Garlelio.Shared.Logger.Formatters;

public class AppUpdaterLogMessageFormatter : ILogMessageFormatter
{
    public string Format(string message, Exception exception, Microsoft.Extensions.Logging.LogLevel logLevel, DateTime date)
    {
        if (exception == null)
        {
            return $"[{date.ToString("dd.MM.yyyy HH:mm:ss.fff z", System.Globalization.CultureInfo.InvariantCulture)}] [v{ApplicationConstants.AppVersion}] {message}";
        }

        return $"[{date.ToString("dd.MM.yyyy HH:mm:ss.fff z", System.Globalization.CultureInfo.InvariantCulture)}] [v{ApplicationConstants.AppVersion}] {message}{Environment.NewLine}{exception}";
    }
}
