/*
 * Ties the start, end and duration text boxes of a view to the UTC interval of one time entry, so
 * editing any box rewrites the interval and re-renders the others. Lost-focus and Up/Down key
 * events feed typed or stepped times into SetStartTime, SetEndTime or SetDurationTime, which
 * change the interval and then call SetCurrentValue to write local-time text back. The most
 * recently formatted duration is cached in _lastValidDuration, both for redisplay and to skip
 * reparsing an untouched duration box. The static helpers move one endpoint by a day when a new
 * time of day crosses the other endpoint on the clock, so an interval can span midnight.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;

#endregion

namespace RenraNix.Handlers
{
    public class StartAndEndTimePickerHandler : IStartAndEndTimePickerHandler, IDurationTimePickerHandler
    {
        /// <summary>
        /// Expression-bodied, so every formatting call reads the current ViewModelBase setting
        /// rather than a value captured at construction.
        /// </summary>
        private static DurationFormat CurrentDurationFormat => ViewModelBase.DurationFormat;
        private static string CurrentNumberFormat => ViewModelBase.NumberFormat;

        #region Fields

        private readonly TextBox _durationTextBox;
        private readonly TextBox _endTimeTextBox;
        private readonly TextBox _startTimeTextBox;
        /// <summary>
        /// Edited in place: every setter writes straight into its timeInterval, whose start and end
        /// hold UTC values.
        /// </summary>
        private readonly TimeEntry _timeEntry;
        private readonly IStartEndDateAware _startEndDateAware;
        /// <summary>
        /// Text last written to the duration box. SetCurrentValue(DURATION) only copies this
        /// string, so it must be refreshed before that call, and TextBoxLostFocus compares against
        /// it to skip reparsing. It stays null until InitialSetup or a setter formats a duration.
        /// </summary>
        private string _lastValidDuration;

        /// <summary>
        /// Zone used to turn stored UTC instants into the clock times shown in the boxes and to
        /// turn typed clock times back into UTC.
        /// </summary>
        private TimeZoneInfo ApplicationTimeZone => TimeZoneFormatInfo.TimeZone;

        #endregion

        #region Constructors

        /// <summary>
        /// The boxes come from the view and may be null; a null box gets no handlers and is skipped
        /// by SetCurrentValue. Events are hooked here, so input is handled as soon as the handler
        /// exists.
        /// </summary>
        public StartAndEndTimePickerHandler(TimeEntry timeEntry,
            IStartEndDateAware startEndAware)
        {
            _timeEntry = timeEntry;
            _startEndDateAware = startEndAware;
            _startTimeTextBox = startEndAware.StartTimeTextBox;
            _endTimeTextBox = startEndAware.EndTimeTextBox;
            _durationTextBox = startEndAware.DurationTextBox;

            InitializeEvents();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only Hours, Minutes and Seconds of the span are used, so whole days are dropped: a
        /// 26h30m interval gives 02:30:00 on the first day of year 1. An entry without an end gives
        /// midnight.
        /// </summary>
        public DateTime? GetDurationTime()
        {
            if (_timeEntry.timeInterval is null)
            {
                return null;
            }

            var ts = _timeEntry.timeInterval.end is not null ? _timeEntry.timeInterval.end.Value - _timeEntry.timeInterval.start : TimeSpan.Zero;
            return new DateTime(1, 1, 1, ts.Hours, ts.Minutes, ts.Seconds);
        }

        public void InitialSetup()
        {
            if (_timeEntry.timeInterval is null)
            {
                return;
            }
            // An entry without an end gets only its start box filled; the duration cache is left
            // as it was.
            SetCurrentValue(TimePickerInput.START_TIME);
            if (_timeEntry.timeInterval.end.HasValue)
            {
                SetCurrentValue(TimePickerInput.END_TIME);
                // Cached before SetCurrentValue(DURATION), which only copies this string into the
                // box.
                _lastValidDuration = DateTimeUtil.FormatTimeSpan(_timeEntry.GetDuration(), ViewModelBase.DurationFormat, ViewModelBase.NumberFormat, ":", "", "", "");
                SetCurrentValue(TimePickerInput.DURATION);
                // Reparsing the text just written sends it through SetDurationTime, so the end is
                // rebuilt as start plus the parsed duration.
                ValidateInputAsValidDateTime(TimePickerInput.DURATION);
            }
        }

        /// <summary>
        /// Rewrites all three boxes from the interval and the cached duration without recomputing
        /// anything; the interval must be non-null because SetCurrentValue reads it directly.
        /// </summary>
        public void Refresh()
        {
            SetCurrentValue(TimePickerInput.START_TIME);
            SetCurrentValue(TimePickerInput.END_TIME);
            SetCurrentValue(TimePickerInput.DURATION);
        }

        /// <summary>
        /// Sets the end equal to the start, which gives a zero duration.
        /// </summary>
        public void ResetDurationTime()
        {
            if (_timeEntry.timeInterval is null)
            {
                return;
            }
            SetDurationTime(TimeSpan.Zero);
        }

        /// <summary>
        /// The end is derived from the start, never the reverse: a start of 09:00 UTC with 1h30m
        /// gives an end of 10:30.
        /// </summary>
        public void SetDurationTime(TimeSpan timeSpan)
        {
            if (_timeEntry.timeInterval is null)
            {
                return;
            }
            // TotalMinutes is fractional, so seconds in the span carry into the end: 90 seconds is
            // 1.5 minutes and gives start plus 1:30.
            _timeEntry.timeInterval.end = _timeEntry.timeInterval.start.AddMinutes(timeSpan.TotalMinutes);
            _lastValidDuration = DateTimeUtil.FormatTimeSpan(timeSpan, CurrentDurationFormat, CurrentNumberFormat, ":", "", "", "");
            SetCurrentValue(TimePickerInput.END_TIME);
            SetCurrentValue(TimePickerInput.DURATION);
        }

        public void SetEndTime(DateTime newDateUtc)
        {
            // Entries without an end are left untouched, so this cannot add an end to an open
            // interval.
            if (_timeEntry.timeInterval is null || !_timeEntry.timeInterval.end.HasValue)
            {
                return;
            }
            // Same hour and minute: only the box text is restored to the model's format, and the
            // interval keeps its seconds.
            if (DateTimeUtil.EqualsByHourAndMinutes(_timeEntry.timeInterval.end.Value, newDateUtc))
            {
                SetCurrentValue(TimePickerInput.END_TIME);
                return;
            }
            SetSecondsToZeroForStartAndEndTime(_timeEntry);
            SetEndTime(_timeEntry, newDateUtc);

            // Computed after SetEndTime's day shift, so a wrap across midnight is reflected: start
            // 22:00, new end 01:00 gives 3h rather than a negative span.
            var ts = _timeEntry.timeInterval.end.GetValueOrDefault() - _timeEntry.timeInterval.start;
            _lastValidDuration = DateTimeUtil.FormatTimeSpan(ts, CurrentDurationFormat, CurrentNumberFormat, ":", "", "", "");
            SetCurrentValue(TimePickerInput.END_TIME);
            SetCurrentValue(TimePickerInput.DURATION);
        }

        public void SetStartTime(DateTime newDateUtc)
        {
            if (_timeEntry.timeInterval is null || DateTimeUtil.EqualsByHourAndMinutes(_timeEntry.timeInterval.start, newDateUtc))
            {
                SetCurrentValue(TimePickerInput.START_TIME);
                return;
            }
            SetSecondsToZeroForStartAndEndTime(_timeEntry);

            // With the end box disabled only the start moves, and its day is chosen relative to
            // now; otherwise the end may move a day and the duration is recomputed.
            if (!_endTimeTextBox.IsEnabled)
            {
                SetStartTimeWhenEndTimeIsDisabled(newDateUtc);
            }
            else
            {
                SetStartTimeWhenEndTimeIsEnabled(newDateUtc);
            }
        }

        /// <summary>
        /// Text is parsed with the duration format for all three boxes. On failure the box is
        /// restored from the model (for duration, the cached text) and false is returned; on
        /// success the parsed parts go through SelectedTimeChange. An input with no box returns
        /// false.
        /// </summary>
        public bool ValidateInputAsValidDateTime(TimePickerInput timePickerInput)
        {
            TextBox textBox = GetTextBox(timePickerInput);
            if (textBox is null)
            {
                return false;
            }
            var isParseSuccess = DateTimeUtil.TryParseTime(textBox.Text, timePickerInput, ViewModelBase.DurationFormat, out var hours, out var minutes, out var seconds);
            if (!isParseSuccess)
            {
                SetCurrentValue(timePickerInput);
                return isParseSuccess;
            }
            SelectedTimeChange(DateTimeUtil.ConvertStringToTimeSpan(hours, minutes, seconds), timePickerInput);
            return isParseSuccess;
        }

        #endregion

        #region Events

        /// <summary>
        /// Up and Down step the end by one minute through SetEndTime, which also refreshes the
        /// duration. Nothing happens for an entry without an end.
        /// </summary>
        private void EndTimeTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (!_timeEntry.timeInterval.end.HasValue)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Up:
                    var newEndTime = _timeEntry.timeInterval.end.GetValueOrDefault()
                          .AddMinutes(1);

                    SetEndTime(newEndTime);
                    break;
                case Key.Down:
                    var newStartTime = _timeEntry.timeInterval.end.GetValueOrDefault().AddMinutes(-1);
                    SetEndTime(newStartTime);
                    break;

                default:
                    break;
            }
        }

        private void InitializeEvents()
        {
            if (_endTimeTextBox is not null)
            {
                _endTimeTextBox.LostFocus += TextBoxLostFocus;
                _endTimeTextBox.KeyUp += EndTimeTextBoxKeyUp;
            }

            if (_startTimeTextBox is not null)
            {
                _startTimeTextBox.LostFocus += TextBoxLostFocus;
                _startTimeTextBox.KeyUp += StartTimeTextBoxKeyUp;
            }

            if (_durationTextBox is not null)
            {
                _durationTextBox.LostFocus += TextBoxLostFocus;
                // The duration box reuses the end-box key handler, so arrow keys there step the
                // end time and the duration follows from it.
                _durationTextBox.KeyUp += EndTimeTextBoxKeyUp;
            }
        }

        /// <summary>
        /// Up is refused when it would put the start after the current UTC time; Down has no lower
        /// bound.
        /// </summary>
        private void StartTimeTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    var newDateTime = _timeEntry.timeInterval.start.AddMinutes(1);
                    if (newDateTime > DateTime.UtcNow)
                    {
                        return;
                    }
                    SetStartTime(newDateTime);
                    break;
                case Key.Down:
                    var newStartTime = _timeEntry.timeInterval.start.AddMinutes(-1);

                    SetStartTime(newStartTime);
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Typed text is applied only when focus leaves a box. Exceptions from parsing or setting
        /// are logged and caught, so they do not propagate out of the WPF event.
        /// </summary>
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is not TextBox senderTextBox)
                {
                    return;
                }
                var pickerInput = GetTimePickerInput(senderTextBox);
                if (!pickerInput.HasValue)
                {
                    return;
                }
                // An unchanged duration box is skipped, so moving focus through it does not
                // rebuild the end from the displayed text.
                if (pickerInput == TimePickerInput.DURATION && senderTextBox.Text.Equals(_lastValidDuration))
                {
                    return;
                }
                ValidateInputAsValidDateTime(pickerInput.Value);
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddToLog(ex, Microsoft.Extensions.Logging.LogLevel.Error, "");
            }
        }

        #endregion

        #region Private Methods

        private TextBox GetTextBox(TimePickerInput timePickerInput)
        {
            return timePickerInput switch
            {
                TimePickerInput.START_TIME => _startTimeTextBox,
                TimePickerInput.END_TIME => _endTimeTextBox,
                TimePickerInput.DURATION => _durationTextBox,
                _ => null
            };
        }

        /// <summary>
        /// Matches by object identity, so only the three boxes handed in by the view are
        /// recognised.
        /// </summary>
        private TimePickerInput? GetTimePickerInput(TextBox textBox)
        {
            if (ReferenceEquals(textBox, _startTimeTextBox))
            {
                return TimePickerInput.START_TIME;
            }

            if (ReferenceEquals(textBox, _endTimeTextBox))
            {
                return TimePickerInput.END_TIME;
            }

            if (ReferenceEquals(textBox, _durationTextBox))
            {
                return TimePickerInput.DURATION;
            }
            return null;
        }

        private void SelectedTimeChange(TimeSpan timeSpan, TimePickerInput timePickerInput)
        {
            // The typed clock time replaces the clock of an existing endpoint on that endpoint's
            // local date: the end for END_TIME when one exists, otherwise the start. For example,
            // a start at 23:30 local and a typed 08:15 give 08:15 local on the same date,
            // converted to UTC.
            var dateTimeUtc = timePickerInput == TimePickerInput.END_TIME && _timeEntry.timeInterval.end.HasValue ? _timeEntry.timeInterval.end.Value : _timeEntry.timeInterval.start;
            var dateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTimeUtc, ApplicationTimeZone);
            // Seconds are kept only for duration input; typed start and end times are whole
            // minutes.
            var newDateTimeLocal = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, timeSpan.Hours,
                timeSpan.Minutes, timePickerInput is TimePickerInput.DURATION ? timeSpan.Seconds : 0);
            var newDateTimeUtc = TimeZoneInfo.ConvertTimeToUtc(newDateTimeLocal, ApplicationTimeZone);

            switch (timePickerInput)
            {
                case TimePickerInput.START_TIME:
                    SetStartTime(newDateTimeUtc);
                    break;

                case TimePickerInput.END_TIME:
                    SetEndTime(newDateTimeUtc);
                    break;

                case TimePickerInput.DURATION:
                    // Duration input uses the parsed span directly, measured from the start.
                    SetDurationTime(timeSpan);
                    break;

                default:
                    break;
            }
        }

        private void SetCurrentValue(TimePickerInput pickerInput)
        {
            var currentTimeValue = string.Empty;
            switch (pickerInput)
            {
                case TimePickerInput.START_TIME:
                    // Formatted with the configured time format and culture in the application
                    // zone.
                    currentTimeValue = TimeZoneInfo.ConvertTimeFromUtc(_timeEntry.timeInterval.start, TimeZoneFormatInfo.TimeZone)
                          .ToString(TimeZoneFormatInfo.TimeFormat, AppCulture.CurrentCulture);
                    break;

                case TimePickerInput.END_TIME:
                    currentTimeValue = TimeZoneInfo.ConvertTimeFromUtc(_timeEntry.timeInterval.end.GetValueOrDefault(),
                        TimeZoneFormatInfo.TimeZone).ToString(TimeZoneFormatInfo.TimeFormat, AppCulture.CurrentCulture);
                    break;

                case TimePickerInput.DURATION:
                    // For duration this uses the cached text and does not compute from the
                    // interval.
                    currentTimeValue = _lastValidDuration;
                    break;
            }

            var textBox = GetTextBox(pickerInput);
            if (textBox != null)
            {
                textBox.Text = currentTimeValue;
            }
        }

        /// <summary>
        /// Chooses the start's day relative to the current clock in the application zone, and
        /// leaves the end and the duration box unchanged.
        /// </summary>
        private void SetStartTimeWhenEndTimeIsDisabled(DateTime newStartTimeUtc)
        {
            var startTimeLocal = TimeZoneInfo.ConvertTimeFromUtc(newStartTimeUtc, ApplicationTimeZone);
            var currentUtcTimeLocal = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, ApplicationTimeZone);
            var daysDifference = (currentUtcTimeLocal.Date - startTimeLocal.Date).TotalDays;
            // A start later today than now moves back a day, and the view's selected date follows:
            // at 10:00, a start of 14:00 today becomes 14:00 yesterday.
            if (daysDifference == 0)
            {
                if (startTimeLocal.TimeOfDay > currentUtcTimeLocal.TimeOfDay)
                {
                    _timeEntry.timeInterval.start = newStartTimeUtc.AddDays(-1);
                    _startEndDateAware.SelectedDate = TimeZoneInfo.ConvertTimeFromUtc(_timeEntry.timeInterval.start, TimeZoneFormatInfo.TimeZone);
                }
                else
                {
                    _timeEntry.timeInterval.start = newStartTimeUtc;
                }
            }
            else if (daysDifference == 1)
            {
                // A start yesterday at or before the current clock moves forward to today: at
                // 10:00, 09:00 yesterday becomes 09:00 today. Starts on any other day are kept as
                // given.
                if (startTimeLocal.TimeOfDay <= currentUtcTimeLocal.TimeOfDay)
                {
                    _timeEntry.timeInterval.start = newStartTimeUtc.AddDays(1);
                    _startEndDateAware.SelectedDate = TimeZoneInfo.ConvertTimeFromUtc(_timeEntry.timeInterval.start, TimeZoneFormatInfo.TimeZone);
                }
                else
                {
                    _timeEntry.timeInterval.start = newStartTimeUtc;
                }
            }
            else
            {
                _timeEntry.timeInterval.start = newStartTimeUtc;
            }
            SetCurrentValue(TimePickerInput.START_TIME);
        }

        /// <summary>
        /// The static helper may move the end by a day, so the duration is recomputed and all three
        /// boxes are redrawn.
        /// </summary>
        private void SetStartTimeWhenEndTimeIsEnabled(DateTime newStartTimeUtc)
        {
            SetStartTime(_timeEntry, newStartTimeUtc);

            _lastValidDuration = DateTimeUtil.FormatTimeSpan(_timeEntry.timeInterval.end.GetValueOrDefault() - _timeEntry.timeInterval.start,
                CurrentDurationFormat, CurrentNumberFormat, ":", "", "", "");

            SetCurrentValue(TimePickerInput.START_TIME);
            SetCurrentValue(TimePickerInput.END_TIME);
            SetCurrentValue(TimePickerInput.DURATION);
        }

        /// <summary>
        /// Compares local times of day only. When the new start crosses the end on the clock, the
        /// stored end moves a day. Example: start 09:00 and end 17:00 on one day, new start 18:00:
        /// it was earlier and is now later, end minus new start is -1h, so the end becomes 17:00
        /// the next day, a 23h interval.
        /// </summary>
        internal static void SetStartTime(TimeEntry timeEntry, DateTime startTimeUtc)
        {
            var end = TimeZoneInfo.ConvertTimeFromUtc(timeEntry.timeInterval.end.GetValueOrDefault(), TimeZoneFormatInfo.TimeZone);
            var oldStart = TimeZoneInfo.ConvertTimeFromUtc(timeEntry.timeInterval.start, TimeZoneFormatInfo.TimeZone);
            var newStart = TimeZoneInfo.ConvertTimeFromUtc(startTimeUtc, TimeZoneFormatInfo.TimeZone);

            // Equal times count as earlier, so a start equal to the end's clock does not trigger a
            // shift.
            var wasOldStartEarlierThanEnd = oldStart.TimeOfDay <= end.TimeOfDay;
            var isNewStartEarlierThanEnd = newStart.TimeOfDay <= end.TimeOfDay;

            if (isNewStartEarlierThanEnd != wasOldStartEarlierThanEnd)
            {
                if (isNewStartEarlierThanEnd)
                {
                    // The end is pulled back a day only if it would still not fall before the new
                    // start.
                    if (timeEntry.timeInterval.end.Value.AddDays(-1) - startTimeUtc >= TimeSpan.Zero)
                    {
                        timeEntry.timeInterval.end = timeEntry.timeInterval.end.Value.AddDays(-1);
                    }
                }
                else
                {
                    if (timeEntry.timeInterval.end.Value - startTimeUtc <= TimeSpan.Zero)
                    {
                        timeEntry.timeInterval.end = timeEntry.timeInterval.end.Value.AddDays(1);
                    }
                }
            }

            timeEntry.timeInterval.start = startTimeUtc;
        }

        /// <summary>
        /// Mirrors the start helper, but it shifts the incoming end instead of the stored one.
        /// Example: start 22:00, end 23:00, new end 01:00 on the start's date: it was later and is
        /// now earlier, 01:00 minus 22:00 is negative, so it becomes 01:00 the next day.
        /// </summary>
        internal static void SetEndTime(TimeEntry timeEntry, DateTime endTimeUtc)
        {
            var end = TimeZoneInfo.ConvertTimeFromUtc(timeEntry.timeInterval.end.GetValueOrDefault(), TimeZoneFormatInfo.TimeZone);
            var oldStart = TimeZoneInfo.ConvertTimeFromUtc(timeEntry.timeInterval.start, TimeZoneFormatInfo.TimeZone);
            var newEnd = TimeZoneInfo.ConvertTimeFromUtc(endTimeUtc, TimeZoneFormatInfo.TimeZone);

            var wasOldEndLaterThanOldStart = end.TimeOfDay >= oldStart.TimeOfDay;
            var isNewEndLaterThanOldStart = newEnd.TimeOfDay >= oldStart.TimeOfDay;

            if (isNewEndLaterThanOldStart != wasOldEndLaterThanOldStart)
            {
                if (isNewEndLaterThanOldStart)
                {
                    // Moved back a day only if the result is still not before the start.
                    if (endTimeUtc.AddDays(-1) - timeEntry.timeInterval.start >= TimeSpan.Zero)
                    {
                        endTimeUtc = endTimeUtc.AddDays(-1);
                    }
                }
                else
                {
                    if (endTimeUtc - timeEntry.timeInterval.start <= TimeSpan.Zero)
                    {
                        endTimeUtc = endTimeUtc.AddDays(1);
                    }
                }
            }

            timeEntry.timeInterval.end = endTimeUtc;
        }

        /// <summary>
        /// Unlike the other static helpers, this tolerates a null entry or interval; the end is
        /// normalised only when present.
        /// </summary>
        internal static void SetSecondsToZeroForStartAndEndTime(TimeEntry timeEntry)
        {
            if (timeEntry is null || timeEntry.timeInterval is null)
            {
                return;
            }

            timeEntry.timeInterval.start = DateTimeUtil.GetDateIgnoreSeconds(timeEntry.timeInterval.start);

            if (timeEntry.timeInterval.end.HasValue)
            {
                timeEntry.timeInterval.end = DateTimeUtil.GetDateIgnoreSeconds(timeEntry.timeInterval.end.Value);
            }
        }

        #endregion
    }
}
