/*
 * Builds lines of the form [timestamp] [v version] [level abbreviation] message, with an
 * invariant-culture timestamp that carries milliseconds and the UTC hour offset; when an exception
 * is given, its full ToString text follows on the next line.
 */
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger.Formatters.Base;

namespace Garlelio.Shared.Logger.Formatters;

public class GarlelioLogMessageFormatter : ILogMessageFormatter
{
    public string Format(string message, Exception exception, Microsoft.Extensions.Logging.LogLevel logLevel, DateTime date)
    {
        if (exception == null)
        {
            return $"[{date.ToString("dd.MM.yyyy HH:mm:ss.fff z", System.Globalization.CultureInfo.InvariantCulture)}] [v{ApplicationConstants.AppVersion}] [{logLevel.GetLogLevelAbbreviation()}] {message}";
        }

        return $"[{date.ToString("dd.MM.yyyy HH:mm:ss.fff z", System.Globalization.CultureInfo.InvariantCulture)}] [v{ApplicationConstants.AppVersion}] [{logLevel.GetLogLevelAbbreviation()}] {message}{Environment.NewLine}{exception}";
    }
}
