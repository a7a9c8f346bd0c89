/*
 * Turns a period and its time entries into a PeriodEntry: a title, start, end and total span, plus
 * one DayEntry per day, newest first, each holding that day's entries grouped into containers.
 * CreatePeriodEntry drives the work and calls protected virtual hooks for the start, end, title,
 * sync flag, day list and spans, so derived creators can replace single steps. Day and period
 * totals prefer the ISO 8601 durations in the data and the period, and fall back to summed
 * container spans. The static helpers for grouping entries by date and for titling periods work
 * without an instance.
 */
using System.Xml;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Managers.DataManager.PeriodEntryCreator.Base
{
    public abstract class PeriodEntryCreatorBase : IPeriodEntryCreator
    {
        protected readonly WorkspaceSettings _workspaceSettings;
        protected readonly TimeEntriesBulk _data;
        protected readonly bool _groupSimilarEntriesDisabled;
        protected readonly DateTime _nowDate;
        protected readonly DateTime _yesterday;
        /// <summary>
        /// Lookups use the indexer, so the dictionary must hold TODAY, YESTERDAY and every period
        /// title that gets asked for, or a KeyNotFoundException is thrown.
        /// </summary>
        protected readonly Dictionary<PeriodTitle, string> _periodTitleTranslations;

        protected PeriodEntryCreatorBase(WorkspaceSettings workspaceSettings, TimeEntriesBulk data,
            bool groupSimilarEntriesDisabled, DateTime nowDate, Dictionary<PeriodTitle, string> periodTitleTranslations)
        {
            _workspaceSettings = workspaceSettings;
            _data = data;
            _groupSimilarEntriesDisabled = groupSimilarEntriesDisabled;
            _nowDate = nowDate;
            _yesterday = _nowDate.AddDays(-1);
            _periodTitleTranslations = periodTitleTranslations;
        }

        public PeriodEntry CreatePeriodEntry(Period period, List<TimeEntry> timeEntries)
        {
            TimeSpan totalPeriodSpan = TimeSpan.Zero;

            DurationFormat durationFormat = _workspaceSettings.GetDurationFormat();

            PeriodEntry periodEntry = new PeriodEntry(durationFormat, _workspaceSettings.numberFormat)
            {
                Start = GetPeriodEntryStart(period, timeEntries),
                End = GetPeriodEntryEnd(period, timeEntries),
                title = GetPeriodEntryTitle(period, timeEntries),
                IsNotSynchronizedPeriod = GetIsNotSynchronizedPeriod(),
                days = new List<DayEntry>()
            };

            // Day keys are yyyy-MM-dd strings, which sort in date order as text, so the descending
            // sort lists the newest day first.
            foreach (var dayAsString in GetDaysList(period, timeEntries)
                                         .OrderByDescending(s => s)
                                         .ToList())
            {
                TimeSpan totalDaySpan = TimeSpan.Zero;

                DayEntry dayEntry = new DayEntry(durationFormat, _workspaceSettings.numberFormat)
                {
                    Entries = new List<TimeEntryContainer>()
                };

                DateTime? dayAsDateTime = DateTimeUtil.ParseDateTime(dayAsString, "yyyy-MM-dd");
                // A null period accepts every parsed day; otherwise the day must lie within the
                // period's range, both ends inclusive. A day that fails to parse gets no date,
                // title or entries.
                if (dayAsDateTime.HasValue &&
                    (period == null ||
                     (dayAsDateTime >= period.dateRange.start &&
                      dayAsDateTime <= period.dateRange.end)))
                {
                    dayEntry.Date = dayAsDateTime.Value;

                    // Today and yesterday get translated words, compared against the injected
                    // nowDate rather than the clock; any other day gets a culture-formatted
                    // weekday, month, day and year label.
                    if (DateTimeUtil.DatesShortEqual(_nowDate, dayAsDateTime.Value))
                    {
                        dayEntry.Title = _periodTitleTranslations[PeriodTitle.TODAY];
                    }
                    else if (DateTimeUtil.DatesShortEqual(_yesterday, dayAsDateTime.Value))
                    {
                        dayEntry.Title = _periodTitleTranslations[PeriodTitle.YESTERDAY];
                    }
                    else
                    {
                        dayEntry.Title = dayAsDateTime.Value.ToString("ddd, MMM dd, yyyy", AppCulture.CurrentCulture);
                    }

                    var containersForDay = GetTimeEntryContainersForDate(timeEntries, dayEntry.Date, _workspaceSettings, _groupSimilarEntriesDisabled);
                    foreach (var container in containersForDay)
                    {
                        dayEntry.Entries?.Add(container);
                        totalDaySpan += container.Span;
                    }
                }

                // Runs even for days rejected above, so their span still comes from the duration
                // map, or stays zero if that fails.
                SetDayEntrySpan(dayEntry, totalDaySpan, dayAsString);

                // The fallback period total sums the computed day spans, not the spans from the
                // duration map.
                totalPeriodSpan += totalDaySpan;

                // Only days with at least one container are listed; an empty day added nothing to
                // the computed total.
                if ((dayEntry.Entries?.Any() ?? false))
                {
                    periodEntry.days.Add(dayEntry);
                }
            }

            SetPeriodEntrySpan(periodEntry, period, totalPeriodSpan);

            return periodEntry;
        }

        protected virtual DateTime GetPeriodEntryStart(Period? period, List<TimeEntry> entries)
        {
            if (period == null || period.dateRange == null)
            {
                // Without a period the range comes from the entries themselves, so the list must
                // not be empty, and for End every entry needs an end time.
                return entries.Min(x => x.timeInterval.start);
            }

            return period.dateRange.start;
        }

        protected virtual DateTime GetPeriodEntryEnd(Period? period, List<TimeEntry> entries)
        {
            if (period == null || period.dateRange == null)
            {
                return entries.Max(x => x.timeInterval.end!.Value);
            }

            return period.dateRange.end;
        }

        protected virtual string GetPeriodEntryTitle(Period? period, List<TimeEntry> entries)
        {
            // Expects approvalSettings to be set; its period type chooses between weekly,
            // semi-monthly and monthly titles.
            return GetTitleForPeriodEntry(period, _nowDate, _workspaceSettings.approvalSettings!.ApprovalPeriodType, _periodTitleTranslations);
        }

        protected virtual bool GetIsNotSynchronizedPeriod()
        {
            return false;
        }

        /// <summary>
        /// Takes the days from the keys of the data's duration map, not from the entries, and keeps
        /// the keys that parse as yyyy-MM-dd and fall inside the period's inclusive range; this
        /// version reads period.dateRange directly, so it needs a period.
        /// </summary>
        protected virtual List<string> GetDaysList(Period? period, List<TimeEntry> timeEntries)
        {
            List<string> retvalDates = new List<string>();

            foreach (var keyValuePair in _data.durationMap)
            {
                var dayAsDateTime = DateTimeUtil.ParseDateTime(keyValuePair.Key, "yyyy-MM-dd");
                if (dayAsDateTime.HasValue &&
                    (dayAsDateTime >= period.dateRange.start &&
                     dayAsDateTime <= period.dateRange.end))
                {
                    retvalDates.Add(keyValuePair.Key);
                }
            }

            return retvalDates;
        }

        protected virtual void SetDayEntrySpan(DayEntry dayEntry, TimeSpan calculatedDaySpan, string dayAsString)
        {
            try
            {
                // The map holds ISO 8601 durations, so "PT1H30M" gives 1 h 30 min; a missing key
                // or a bad format falls back to the sum of the day's containers.
                dayEntry.Span = XmlConvert.ToTimeSpan(_data.durationMap[dayAsString]);
            }
            catch
            {
                dayEntry.Span = calculatedDaySpan;
            }
        }

        protected virtual void SetPeriodEntrySpan(PeriodEntry periodEntry, Period period, TimeSpan caluclatedPeriodSpan)
        {
            try
            {
                // The same rule applies to the period: its total duration string wins, and the
                // computed sum is used when that cannot be read, including when period is null.
                periodEntry.span = XmlConvert.ToTimeSpan(period.total);
            }
            catch
            {
                periodEntry.span = caluclatedPeriodSpan;
            }
        }

        internal static List<TimeEntryContainer> GetTimeEntryContainersForDate(List<TimeEntry> timeEntries, DateTime forDate, WorkspaceSettings wsSettings, bool groupSimilarEntriesDisabled)
        {
            try
            {
                // An entry belongs to the day on which it starts in its own time zone; entries
                // flagged with missing required fields are compared on their raw start, and
                // entries with no time interval are skipped.
                IEnumerable<TimeEntry> forThisDate = timeEntries.Where(timeEntry =>
                {
                    if (timeEntry.timeInterval == null)
                        return false;

                    var convertedDate = !timeEntry.HasMissingRequiredFields
                        ? TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.start, timeEntry.GetEntryTimeZone(wsSettings))
                        : timeEntry.timeInterval.start;

                    return convertedDate.Date == forDate.Date;
                });

                if (forThisDate == null || !forThisDate.Any())
                {
                    return new List<TimeEntryContainer>();
                }

                List<TimeEntryContainer> retVal = new List<TimeEntryContainer>();

                foreach (TimeEntry forThisDateEntry in forThisDate)
                {
                    if (groupSimilarEntriesDisabled)
                    {
                        TimeEntryContainer newContainer = forThisDateEntry.CreateTimeEntryContainer(wsSettings);
                        retVal.Add(newContainer);
                        continue;
                    }

                    TimeEntryContainer? containerForThisDate = null;

                    // With grouping on, the entry joins the first existing container it should be
                    // grouped with, found by a linear scan, and its duration is added to that
                    // container's span.
                    for (int i = 0; i < retVal.Count; i++)
                    {
                        TimeEntryContainer container = retVal[i];

                        if (forThisDateEntry.ShouldBeGroupedToContainer(container))
                        {
                            containerForThisDate = container;
                            break;
                        }
                    }

                    if (containerForThisDate != null)
                    {
                        containerForThisDate.Span += forThisDateEntry.GetDuration();
                        containerForThisDate.Items.Add(forThisDateEntry);
                    }
                    else
                    {
                        // When nothing matches, a new container is started from this entry, and
                        // later entries of the same day can join it.
                        TimeEntryContainer newContainer = forThisDateEntry.CreateTimeEntryContainer(wsSettings);
                        retVal.Add(newContainer);
                    }
                }

                // Containers are ordered by their earliest start, latest first; the formatted
                // start string from the out parameter is not used.
                return retVal.OrderByDescending(x => x.Items.GetEarliestStart(wsSettings, out string startFormated)).ToList();
            }
            catch (Exception ex)
            {
                // Any failure is logged and gives no containers, so that day is left out of the
                // period.
                GarlelioLogger.AddError(ex);
                return new List<TimeEntryContainer>();
            }
        }

        /// <summary>
        /// Chooses a period title. A null period gets the not-synchronized word, and a semi-monthly
        /// period always shows a start-end range. A weekly or monthly period is called this or last
        /// week or month when now, or now minus one week or month, falls inside it. Older monthly
        /// periods show the end month's full name and older weekly periods show a range. Month
        /// names and ranges get ", year" appended when the end year differs from now's year.
        /// </summary>
        public static string GetTitleForPeriodEntry(Period? period, DateTime now, ApprovalPeriod approvalPeriodType, Dictionary<PeriodTitle, string> words)
        {
            if (period == null)
            {
                return words[PeriodTitle.NOT_SYNC];
            }

            string yearStr = period.dateRange.end.Year != now.Year
                ? $", {period.dateRange.end.Year}"
                : string.Empty;

            if (approvalPeriodType == ApprovalPeriod.SEMI_MONTHLY)
            {
                return period.dateRange.start.ToString("MMM dd", AppCulture.CurrentCulture) + " - " + period.dateRange.end.ToString("MMM dd", AppCulture.CurrentCulture) + yearStr;
            }

            // Example: for a weekly period that ended three days before now and began six days
            // before that, now is outside the period but now minus seven days is inside it, so it
            // is titled last week.
            var thisTime = approvalPeriodType == ApprovalPeriod.WEEKLY
                ? now.AddDays(-7)
                : now.AddMonths(-1);

            if (now >= period.dateRange.start && now <= period.dateRange.end)
            {
                return approvalPeriodType == ApprovalPeriod.WEEKLY ? words[PeriodTitle.THIS_WEEK] : words[PeriodTitle.THIS_MONTH];
            }

            if (thisTime >= period.dateRange.start && thisTime <= period.dateRange.end)
            {
                return approvalPeriodType == ApprovalPeriod.WEEKLY ? words[PeriodTitle.LAST_WEEK] : words[PeriodTitle.LAST_MONTH];
            }

            if (approvalPeriodType != ApprovalPeriod.WEEKLY)
            {
                return period.dateRange.end.ToString("MMMM", AppCulture.CurrentCulture) + yearStr;
            }

            return period.dateRange.start.ToString("MMM dd", AppCulture.CurrentCulture) + " - " + period.dateRange.end.ToString("MMM dd", AppCulture.CurrentCulture) + yearStr;
        }
    }
}
