using Garlelio.Shared.DateTimeParser.Base;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;

namespace Garlelio.Tests;

public class DateTimeParserTests
{
    [Fact]
    public void DurationField_ParsesHoursAndMinutes()
    {
        var parser = DateTimeParserFactory.GetParser(TimePickerInput.DURATION);

        Assert.True(parser.TryParse("1h 30m", DurationFormat.FULL, out var hours, out var minutes, out _));
        Assert.Equal(1, int.Parse(hours));
        Assert.Equal(30, int.Parse(minutes));
    }

    // Runs the parser the way the time fields do; null when the text is rejected.
    private static string Parse(string text, TimePickerInput input, DurationFormat format = DurationFormat.FULL)
    {
        return DateTimeUtil.TryParseTime(text, input, format, out var h, out var m, out var s) ? $"{h}:{m}:{s}" : null;
    }

    [Theory]
    [InlineData("5", DurationFormat.FULL, "00:05:00")]          // one bare digit: minutes in classic format
    [InlineData("5", DurationFormat.DECIMAL, "05:00:00")]       // ... hours in decimal format
    [InlineData("45", DurationFormat.COMPACT, "00:45:00")]
    [InlineData("45", DurationFormat.DECIMAL_TRIMMED, "45:00:00")]
    [InlineData("130", DurationFormat.FULL, "01:30:00")]        // H MM
    [InlineData("175", DurationFormat.FULL, "02:15:00")]        // minute overflow carries
    [InlineData("0945", DurationFormat.FULL, "09:45:00")]       // HH MM
    [InlineData("13045", DurationFormat.FULL, "01:30:45")]      // H MM SS
    [InlineData("013045", DurationFormat.FULL, "01:30:45")]     // HH MM SS
    [InlineData("1003045", DurationFormat.FULL, "100:30:45")]   // HHH MM SS
    [InlineData("1:30", DurationFormat.FULL, "01:30:00")]
    [InlineData("1:30:15", DurationFormat.FULL, "01:30:15")]
    [InlineData("1.5", DurationFormat.FULL, "01:30:00")]        // bare decimal is hours
    [InlineData("0.5", DurationFormat.FULL, "00:30:00")]
    [InlineData("2.00", DurationFormat.FULL, "02:00:00")]
    [InlineData("26h", DurationFormat.FULL, "26:00:00")]        // hours do not wrap at a day
    [InlineData("90min", DurationFormat.FULL, "01:30:00")]
    [InlineData("1.5m", DurationFormat.FULL, "00:01:30")]
    [InlineData("1H30M15S", DurationFormat.FULL, "01:30:15")]   // markers are case-insensitive
    [InlineData("1h30min15s", DurationFormat.FULL, "01:30:15")]
    [InlineData("2m 30s", DurationFormat.FULL, "00:02:30")]
    public void DurationField_ReadsDigitsMarkersColonsAndDecimals(string text, DurationFormat format, string expected)
    {
        Assert.Equal(expected, Parse(text, TimePickerInput.DURATION, format));
    }

    [Theory]
    [InlineData("10am")]        // a time of day is not a duration
    [InlineData("2.5s")]        // seconds take no fraction
    [InlineData(".5")]          // no whole part
    [InlineData("1.5.2")]       // two decimal points
    [InlineData("1.5,2")]       // dot and comma mixed
    [InlineData("12345678")]    // more than seven digits
    [InlineData("1x")]
    [InlineData("")]
    [InlineData(null)]
    public void DurationField_RejectsInvalidText(string text)
    {
        Assert.False(DateTimeUtil.TryParseTime(text, TimePickerInput.DURATION, DurationFormat.FULL, out var h, out var m, out var s));
        Assert.Equal("00:00:00", $"{h}:{m}:{s}");
    }

    [Theory]
    [InlineData("9", "09:00:00")]
    [InlineData("12", "12:00:00")]
    [InlineData("24", "00:00:00")]       // 24 is midnight
    [InlineData("93", "09:03:00")]       // above 24: one hour digit, one minute digit
    [InlineData("9.3", "09:03:00")]      // a separator splits two digits the same way
    [InlineData("930", "09:30:00")]
    [InlineData("9:30", "09:30:00")]
    [InlineData("9.30", "09:30:00")]
    [InlineData("9,30", "09:30:00")]
    [InlineData("960", "10:00:00")]      // minutes of 60 or more roll into the next hour
    [InlineData("175", "02:15:00")]
    [InlineData("2375", "00:15:00")]     // ... and hour 23 wraps to 0
    [InlineData("0930", "09:30:00")]
    [InlineData("09:30", "09:30:00")]
    [InlineData("9pm", "21:00:00")]
    [InlineData("930 PM", "21:30:00")]
    [InlineData("10:30am", "10:30:00")]
    [InlineData("12am", "00:00:00")]
    [InlineData("9p", "21:00:00")]
    public void StartEndField_ReadsTimeOfDay(string text, string expected)
    {
        Assert.Equal(expected, Parse(text, TimePickerInput.START_TIME));
        Assert.Equal(expected, Parse(text, TimePickerInput.END_TIME));
    }

    [Theory]
    [InlineData("2400")]      // four digits allow hours below 24 only
    [InlineData("0:930")]     // four digits with a separator must be HH:MM
    [InlineData("9:3.0")]     // more than one separator
    [InlineData("9.3:0")]
    [InlineData("12345")]     // more than four digits
    [InlineData("1h")]        // unit markers belong to durations
    [InlineData("30m")]
    [InlineData("13pm")]      // 12-hour clock takes 1-12
    [InlineData("abc")]
    public void StartEndField_RejectsInvalidText(string text)
    {
        Assert.Null(Parse(text, TimePickerInput.START_TIME));
    }
}
