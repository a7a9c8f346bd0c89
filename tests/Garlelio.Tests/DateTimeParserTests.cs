using Garlelio.Shared.DateTimeParser.Base;
using Garlelio.Shared.Enums;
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
}
