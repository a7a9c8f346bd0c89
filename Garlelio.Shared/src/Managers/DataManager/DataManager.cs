/*
 * Turns a bulk of time entries into a list of period entries: one entry per approval period, plus
 * an optional leading group of not-synchronized entries. GetPeriodEntries checks its inputs and
 * converts the current time into the application time zone. It then sorts the periods from the
 * status map newest first and splits the entries with
 * GetTimeEntriesAndTimeEntriesWithMissingFieldsLists. Entries with missing required fields go to a
 * NotSynchronizedPeriodEntryCreator, and the rest go to a RegularPeriodEntryCreator once per
 * period. PeriodTitleTranslations must be set before the first call.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Managers.DataManager.PeriodEntryCreator;
using Garlelio.Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlelio.Shared.Managers.DataManager
{
    public class DataManager : IDataManager
    {
        public Dictionary<PeriodTitle, string> PeriodTitleTranslations { get; set; }

        /// <summary>
        /// Returns the not-synchronized entry first, then one entry per period, and drops any entry
        /// that has no days. Every exception, including those thrown by the checks below, is logged
        /// and turned into an empty list instead of reaching the caller.
        /// </summary>
        public List<PeriodEntry> GetPeriodEntries(TimeEntriesBulk data, WorkspaceSettings wsSettings, bool groupSimilarEntriesDisabled, TimeZoneInfo applicationTimeZone, DateTime? nowDate = null)
        {
            try
            {
                if (PeriodTitleTranslations == null || PeriodTitleTranslations.Count == 0)
                {
                    throw new NullReferenceException("PeriodTitleTranslations dictionary is empty/null. You need to set Words dictionary first.");
                }

                if (data == null)
                {
                    throw new NullReferenceException("Data cannot be null.");
                }

                if (wsSettings == null)
                {
                    throw new NullReferenceException("Workspace settings cannot be null.");
                }

                var apprType = wsSettings.approvalSettings.ApprovalPeriodType;
                var result = new List<PeriodEntry>();
                // nowDate is read as UTC, and leaving it null uses the current UTC time. The
                // converted value is shared by both creators.
                var now = TimeZoneUtil.ConvertFromUtc(nowDate ?? DateTime.UtcNow, applicationTimeZone);
                var periods = new List<Period>();

                foreach (var item in data.GetProperStatusMap(apprType))
                {
                    periods.Add(item.Value);
                }

                // Sorts by period start, newest first, so recent periods come before older ones in
                // the result.
                periods = periods.OrderByDescending(p => p.dateRange.start).ToList();

                GetTimeEntriesAndTimeEntriesWithMissingFieldsLists(data.timeEntriesList, out var timeEntries, out var timeEntriesWithMissingFields);
                var regularPeriodEntriesCreator = new RegularPeriodEntryCreator(wsSettings, data, groupSimilarEntriesDisabled, now, PeriodTitleTranslations);

                // The not-synchronized group is built without a period and is added ahead of all
                // regular periods.
                if (timeEntriesWithMissingFields?.Count > 0)
                { 
                    var notSynchronizedEntriesCreator = new NotSynchronizedPeriodEntryCreator(wsSettings, data, groupSimilarEntriesDisabled, now, PeriodTitleTranslations);
                    var notSynchronizedPeriodEntry = notSynchronizedEntriesCreator.CreatePeriodEntry(null, timeEntriesWithMissingFields);

                    if (notSynchronizedPeriodEntry?.days is { Count: > 0 })
                    {
                        result.Add(notSynchronizedPeriodEntry);
                    }
                }

                foreach (var period in periods)
                {
                    // Every period receives the whole list of complete entries, and the creator
                    // decides which of them fall inside the period.
                    var periodEntry = regularPeriodEntriesCreator.CreatePeriodEntry(period, timeEntries);

                    if (periodEntry?.days is { Count: > 0 })
                    {
                        result.Add(periodEntry);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                return new List<PeriodEntry>();
            }
        }

        /// <summary>
        /// Both out lists are always created, so a null input yields two empty lists. An entry is
        /// kept only when it and its interval are non-null, its interval has an end, and it is not
        /// marked for deletion. For example, an entry whose end is still null lands in neither
        /// list.
        /// </summary>
        internal static void GetTimeEntriesAndTimeEntriesWithMissingFieldsLists(IEnumerable<TimeEntry> fullEntriesList, out List<TimeEntry> timeEntries, out List<TimeEntry> timeEntriesWithMissingFields)
        {
            timeEntries = new List<TimeEntry>();
            timeEntriesWithMissingFields = new List<TimeEntry>();

            if (fullEntriesList == null)
            {
                return;
            }

            foreach (var entry in fullEntriesList)
            {
                if (entry != null && entry.timeInterval != null)
                {
                    if (entry.timeInterval.end.HasValue && entry.SaveOperation != SaveOperation.DELETE)
                    {
                        if (entry.HasMissingRequiredFields)
                        {
                            timeEntriesWithMissingFields.Add(entry);
                        }
                        else
                        {
                            timeEntries.Add(entry);
                        }
                    }
                }
            }
        }
    }
}
