/*
 * Declares a try-parse that yields hours, minutes and seconds strings for a DurationFormat.
 */
using Garlelio.Shared.Model;

namespace Garlelio.Shared.DateTimeParser.Base;

public interface IDateTimeParser
{
    bool TryParse(string dateTimeAsString, DurationFormat durationFormat, out string hours, out string minutes, out string seconds);
}
