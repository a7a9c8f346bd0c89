/*
 * Acts as a template for time-text parsers. The public TryParse builds a DateTimeParserData, lets
 * the subclass Validate it, and only then calls the subclass's protected TryParse. Because
 * Validate runs first on each call, a subclass can keep state from Validate for its parse step.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.DateTimeParser.Base
{
    public abstract class DateTimeParserBase : IDateTimeParser
    {
        /// <summary>
        /// Tries to parse the given string into hours, minutes and seconds, each padded to two digits.
        /// </summary>
        public bool TryParse(string dateTimeAsString, DurationFormat durationFormat, out string hours, out string minutes, out string seconds)
        {
            hours = "00";
            minutes = "00";
            seconds = "00";

            try
            {
                DateTimeParserData parserData = new DateTimeParserData(dateTimeAsString);
                if (!parserData.IsValid || !Validate(parserData))
                {
                    return false;
                }

                // This is reached only after both the data and the subclass have accepted the
                // input.
                bool isRecognized = TryParse(parserData, durationFormat, out hours, out minutes, out seconds);

                // Padding applies only to recognized results. On a plain false, the outputs are
                // whatever the subclass left, which is "00" in DurationParser and
                // StartEndTimeParser.
                if (isRecognized)
                {
                    hours = DateTimeUtil.AddLeadingZero(hours);
                    minutes = DateTimeUtil.AddLeadingZero(minutes);
                    seconds = DateTimeUtil.AddLeadingZero(seconds);
                }

                return isRecognized;
            }
            catch
            {
                // Any exception from the data setup, Validate or the subclass parse ends as false
                // with every output reset, because the subclass may have assigned partial values
                // before throwing.
                hours = "00";
                minutes = "00";
                seconds = "00";

                return false;
            }
        }

        protected abstract bool TryParse(DateTimeParserData data, DurationFormat durationFormat, out string hours, out string minutes, out string seconds);
        protected abstract bool Validate(DateTimeParserData data);
    }
}
