/*
 * Builds the single period entry that gathers time entries with missing required fields by
 * overriding steps of the base creator. Days come from entry start dates instead of a period,
 * spans are copied as given, and the title is the NOT_SYNC translation. GetIsNotSynchronizedPeriod
 * marks the result as this group.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Managers.DataManager.PeriodEntryCreator.Base;
using Garlelio.Shared.Model;
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Managers.DataManager.PeriodEntryCreator
{
    public class NotSynchronizedPeriodEntryCreator : PeriodEntryCreatorBase
    {
        public NotSynchronizedPeriodEntryCreator(WorkspaceSettings workspaceSettings, TimeEntriesBulk data, bool groupSimilarEntriesDisabled, DateTime nowDate, Dictionary<PeriodTitle, string> titleTranslations)
            : base(workspaceSettings, data, groupSimilarEntriesDisabled, nowDate, titleTranslations)
        {
        }

        /// <summary>
        /// Ignores period, which DataManager passes as null, and throws if any entry has no missing
        /// required fields. Days are start dates formatted yyyy-MM-dd and kept once each in order
        /// of first appearance, so two entries starting on the same day give one string.
        /// </summary>
        protected override List<string> GetDaysList(Period period, List<TimeEntry> timeEntries)
        {
            var daysList = new List<string>();

            foreach (var timeEntry in timeEntries)
            {
                if (!timeEntry.HasMissingRequiredFields)
                {
                    throw new Exception($"{nameof(NotSynchronizedPeriodEntryCreator)} expects only " +
                        $"entry that has HasMissingRequiredFields set to true. Entry {timeEntry} has HasMissingRequiredFields set to false");
                }

                var day = timeEntry.timeInterval.start.ToString("yyyy-MM-dd");

                if (!daysList.Contains(day))
                {
                    daysList.Add(day);
                }
            }

            return daysList;
        }

        protected override void SetDayEntrySpan(DayEntry dayEntry, TimeSpan daySpan, string day)
        {
            dayEntry.Span = daySpan;
        }

        protected override void SetPeriodEntrySpan(PeriodEntry periodEntry, Period period, TimeSpan periodSpan)
        {
            periodEntry.span = periodSpan;
        }

        protected override string GetPeriodEntryTitle(Period period, List<TimeEntry> entries)
        {
            // The dictionary indexer throws KeyNotFoundException if NOT_SYNC has no translation.
            return _periodTitleTranslations[PeriodTitle.NOT_SYNC];
        }

        protected override bool GetIsNotSynchronizedPeriod()
        {
            return true;
        }
    }
}
