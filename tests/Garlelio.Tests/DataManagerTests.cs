using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Managers.DataManager;
using Garlelio.Shared.Managers.DataManager.PeriodEntryCreator.Base;
using Garlelio.Shared.Model;

namespace Garlelio.Tests;

public class DataManagerTests
{
    private static readonly DateTime Now = new(2024, 3, 6, 12, 0, 0, DateTimeKind.Utc); // a Wednesday

    private static readonly Dictionary<PeriodTitle, string> Words = Enum.GetValues<PeriodTitle>().ToDictionary(t => t, t => t.ToString());

    private static readonly WorkspaceSettings Settings = new() { approvalSettings = new ApprovalSettings { approvalPeriod = ApprovalSettings.WEEKLY } };

    private static TimeEntry Entry(string description, string start, int minutes, bool missingFields = false, SaveOperation save = SaveOperation.NONE)
    {
        var from = DateTime.Parse(start);
        return new TimeEntry
        {
            description = description,
            HasMissingRequiredFields = missingFields,
            SaveOperation = save,
            timeInterval = new TimeInterval { start = from, end = minutes < 0 ? null : from.AddMinutes(minutes) }
        };
    }

    private static Period Period(string start, string end, string total) => new() { dateRange = new DateRange { start = DateTime.Parse(start), end = DateTime.Parse(end) }, total = total };

    private static TimeEntriesBulk Data() => new()
    {
        // Older period first: the result must still put the newest first.
        periodStatusMap = new Dictionary<string, Period>
        {
            ["last"] = Period("2024-02-26", "2024-03-03", null),
            ["this"] = Period("2024-03-04", "2024-03-10", "PT5H"),
        },
        durationMap = new Dictionary<string, string>
        {
            ["2024-03-06"] = "PT3H", ["2024-03-05"] = "PT2H", ["2024-03-08"] = "PT1H", ["2024-02-28"] = "bad",
        },
        timeEntriesList = new List<TimeEntry>
        {
            Entry("A", "2024-03-06T09:00", 60),
            Entry("A", "2024-03-06T11:00", 30),
            Entry("B", "2024-03-06T08:00", 15),
            Entry("C", "2024-03-05T10:00", 120),
            Entry("D", "2024-02-28T10:00", 60),
            Entry("running", "2024-03-06T11:30", -1),
            Entry("deleted", "2024-03-06T07:00", 10, save: SaveOperation.DELETE),
            Entry("incomplete", "2024-03-01T10:00", 45, missingFields: true),
        }
    };

    private static List<PeriodEntry> GetPeriodEntries(bool groupingDisabled = false)
    {
        return new DataManager { PeriodTitleTranslations = Words }.GetPeriodEntries(Data(), Settings, groupingDisabled, TimeZoneInfo.Utc, Now);
    }

    [Fact]
    public void GetPeriodEntries_GroupsEntriesIntoPeriodsAndDays()
    {
        var periods = GetPeriodEntries();

        // Not-synchronized group first, then the periods newest first.
        Assert.Equal(new[] { "NOT_SYNC", "THIS_WEEK", "LAST_WEEK" }, periods.Select(p => p.title));
        Assert.True(periods[0].IsNotSynchronizedPeriod);
        Assert.Equal("incomplete", Assert.Single(Assert.Single(periods[0].days).Entries).Description);
        Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), periods[0].Start);
        Assert.Equal(new DateTime(2024, 3, 1, 10, 45, 0), periods[0].End);

        // Days newest first; a durationMap day without entries (03-08) is left out.
        var week = periods[1];
        Assert.Equal(new[] { new DateTime(2024, 3, 6), new DateTime(2024, 3, 5) }, week.days.Select(d => d.Date));
        Assert.Equal(new[] { "TODAY", "YESTERDAY" }, week.days.Select(d => d.Title));

        // Running and deleted entries are dropped; similar entries share a container, newest container first.
        var today = week.days[0].Entries;
        Assert.Equal(new[] { "A", "B" }, today.Select(c => c.Description));
        Assert.Equal(2, today[0].Items.Count);
        Assert.Equal(TimeSpan.FromMinutes(90), today[0].Span);
        Assert.Equal(new DateTime(2024, 2, 28), Assert.Single(periods[2].days).Date);
    }

    [Fact]
    public void GetPeriodEntries_ServerTotalsWinAndCalculatedSpansAreTheFallback()
    {
        var periods = GetPeriodEntries();

        Assert.Equal(TimeSpan.FromMinutes(45), periods[0].span);
        Assert.Equal(TimeSpan.FromHours(5), periods[1].span);               // period.total
        Assert.Equal(TimeSpan.FromHours(3), periods[1].days[0].Span);      // durationMap
        Assert.Equal(TimeSpan.FromHours(1), periods[2].days[0].Span);      // "bad" duration: summed entries
        Assert.Equal(TimeSpan.FromHours(1), periods[2].span);              // no total: summed days
    }

    [Fact]
    public void GetPeriodEntries_GroupingDisabled_OneContainerPerEntry()
    {
        var today = GetPeriodEntries(groupingDisabled: true)[1].days[0].Entries;

        Assert.Equal(new[] { "A", "A", "B" }, today.Select(c => c.Description));
        Assert.All(today, c => Assert.Single(c.Items));
    }

    [Fact]
    public void GetPeriodEntries_WithoutTranslationsReturnsEmptyList()
    {
        Assert.Empty(new DataManager().GetPeriodEntries(Data(), Settings, false, TimeZoneInfo.Utc, Now));
    }

    [Theory]
    [InlineData(ApprovalPeriod.WEEKLY, "2024-03-04", "2024-03-10", "THIS_WEEK")]
    [InlineData(ApprovalPeriod.WEEKLY, "2024-02-26", "2024-03-03", "LAST_WEEK")]
    [InlineData(ApprovalPeriod.WEEKLY, "2024-02-12", "2024-02-18", "{0:MMM dd} - {1:MMM dd}")]
    [InlineData(ApprovalPeriod.WEEKLY, "2023-02-13", "2023-02-19", "{0:MMM dd} - {1:MMM dd}, 2023")]
    [InlineData(ApprovalPeriod.MONTHLY, "2024-03-01", "2024-03-31", "THIS_MONTH")]
    [InlineData(ApprovalPeriod.MONTHLY, "2024-02-01", "2024-02-29", "LAST_MONTH")]
    [InlineData(ApprovalPeriod.MONTHLY, "2024-01-01", "2024-01-31", "{1:MMMM}")]
    [InlineData(ApprovalPeriod.MONTHLY, "2023-11-01", "2023-11-30", "{1:MMMM}, 2023")]
    [InlineData(ApprovalPeriod.SEMI_MONTHLY, "2024-03-01", "2024-03-15", "{0:MMM dd} - {1:MMM dd}")]
    public void GetTitleForPeriodEntry_NamesCurrentAndPreviousPeriodsElseShowsDates(ApprovalPeriod type, string start, string end, string expected)
    {
        var period = Period(start, end, null);
        expected = string.Format(AppCulture.CurrentCulture, expected, period.dateRange.start, period.dateRange.end);

        Assert.Equal(expected, PeriodEntryCreatorBase.GetTitleForPeriodEntry(period, Now, type, Words));
        Assert.Equal("NOT_SYNC", PeriodEntryCreatorBase.GetTitleForPeriodEntry(null, Now, type, Words));
    }
}
