/*
 * Decides whether a daily time window, limited to chosen weekdays, covers a given moment, and
 * whether its start or stop still lies ahead today. Both public checks first call
 * ValidateScheduleData. It loads the day flags into a shared static dictionary and reports whether
 * the window crosses midnight and whether today and yesterday are ticked. Only the time-of-day
 * parts of the dates are compared.
 */
using Garlelio.Shared.Model;
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Helpers
{
    public static class ScheduleDataHelper
    {
        /// <summary>
        /// This dictionary is shared by all calls and is overwritten with the caller's day flags
        /// each time ValidateScheduleData runs. The initial true values are replaced before any
        /// read.
        /// </summary>
        private static readonly Dictionary<DayOfWeek, bool> ScheduleDaysDictionary = new Dictionary<DayOfWeek, bool>
        {
            { DayOfWeek.Monday, true },
            { DayOfWeek.Tuesday, true },
            { DayOfWeek.Wednesday, true },
            { DayOfWeek.Thursday, true },
            { DayOfWeek.Friday, true },
            { DayOfWeek.Saturday, true },
            { DayOfWeek.Sunday, true }
        };

        public static bool IsWithinScheduledTime(ScheduleData data, DateTime nowDate)
        {
            var res = ValidateScheduleData(data, nowDate);
            if (!res.IsValid) return false;

            // This branch handles an overnight window, for example start 22:00 and stop 06:00. The
            // evening part belongs to today's schedule and the morning part to the previous day's.
            if (res.StartGreaterThanStop)
            {
                // Because the result is valid, yesterday must be ticked when today is not. So only
                // the morning tail before the stop time counts, and at 23:00 this returns false.
                if (!res.TodayChecked)
                {
                    return nowDate.TimeOfDay < data.StopSchedule.TimeOfDay;
                }

                if (!res.YesterdayChecked)
                {
                    return nowDate.TimeOfDay > data.StartSchedule.TimeOfDay;
                }

                return nowDate.TimeOfDay > data.StartSchedule.TimeOfDay || nowDate.TimeOfDay < data.StopSchedule.TimeOfDay;
            }

            // This is a same-day window with strict comparisons, so the exact start and stop
            // moments fall outside it.
            return nowDate.TimeOfDay > data.StartSchedule.TimeOfDay && nowDate.TimeOfDay < data.StopSchedule.TimeOfDay;
        }

        public static void CanScheduleStartStopTime(ScheduleData data, DateTime nowDate, out bool canScheduleStart, out bool canScheduleStop)
        {
            canScheduleStart = canScheduleStop = false;

            var res = ValidateScheduleData(data, nowDate);
            if (!res.IsValid) return;

            // With an overnight window and today unticked, nothing starts today. Only yesterday's
            // run can still stop later.
            if (res.StartGreaterThanStop && !res.TodayChecked)
            {
                canScheduleStart = false;
                canScheduleStop = nowDate.TimeOfDay < data.StopSchedule.TimeOfDay;
                return;
            }

            canScheduleStart = nowDate.TimeOfDay < data.StartSchedule.TimeOfDay;
            canScheduleStop = nowDate.TimeOfDay < data.StopSchedule.TimeOfDay;
        }

        public static ValidateScheduleDataResult ValidateScheduleData(ScheduleData data, DateTime nowDate)
        {
            if (data == null || data.ScheduleActive == false)
                return new ValidateScheduleDataResult(false);

            ScheduleDaysDictionary[DayOfWeek.Monday] = data.ScheduleOnMonday;
            ScheduleDaysDictionary[DayOfWeek.Tuesday] = data.ScheduleOnTuesday;
            ScheduleDaysDictionary[DayOfWeek.Wednesday] = data.ScheduleOnWednesday;
            ScheduleDaysDictionary[DayOfWeek.Thursday] = data.ScheduleOnThursday;
            ScheduleDaysDictionary[DayOfWeek.Friday] = data.ScheduleOnFriday;
            ScheduleDaysDictionary[DayOfWeek.Saturday] = data.ScheduleOnSaturday;
            ScheduleDaysDictionary[DayOfWeek.Sunday] = data.ScheduleOnSunday;

            // Equal start and stop also count as crossing midnight. With both days ticked, the
            // window then covers the whole day except that single instant.
            var startGreaterThanStop = data.StartSchedule.TimeOfDay >= data.StopSchedule.TimeOfDay;
            var isTodayScheduled = ScheduleDaysDictionary[nowDate.DayOfWeek];
            var isYesterdayScheduled = ScheduleDaysDictionary[nowDate.AddDays(-1).DayOfWeek];

            // An overnight window is valid when either today or yesterday is ticked, since its
            // morning part can come from yesterday. A same-day window needs today ticked.
            return new ValidateScheduleDataResult(startGreaterThanStop ? isTodayScheduled || isYesterdayScheduled : isTodayScheduled,
                                                  startGreaterThanStop, isTodayScheduled, isYesterdayScheduled);
        }
    }

    public class ValidateScheduleDataResult
    {
        public bool IsValid { get; set; }
        public bool StartGreaterThanStop { get; set; }
        public bool TodayChecked { get; set; }
        public bool YesterdayChecked { get; set; }

        public ValidateScheduleDataResult(bool isValid, bool startGreaterThanStop = false, bool todayChecked = false, bool yesterdayChecked = false)
        {
            IsValid = isValid;
            StartGreaterThanStop = startGreaterThanStop;
            TodayChecked = todayChecked;
            YesterdayChecked = yesterdayChecked;
        }

        public ValidateScheduleDataResult() { }
    }
}
