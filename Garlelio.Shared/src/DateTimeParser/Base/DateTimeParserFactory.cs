/*
 * Maps a time picker field to a parser. Start and end times share the clock parser, DURATION gets
 * DurationParser, and any other value gives null, which callers must check. Each call returns a
 * new instance, so DurationParser state is never shared between calls.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.DateTimeParser.Base
{
    public static class DateTimeParserFactory
    {
        public static IDateTimeParser GetParser(TimePickerInput pickerInput)
        {
            switch (pickerInput)
            {
                case TimePickerInput.END_TIME:
                case TimePickerInput.START_TIME:
                    return new StartEndTimeParser();
                case TimePickerInput.DURATION:
                    return new DurationParser();
                default:
                    return null;
            }
        }
    }
}
