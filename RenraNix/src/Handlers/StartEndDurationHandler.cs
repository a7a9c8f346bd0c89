/*
 * Keeps a time entry's UTC start, end and duration in step with three number-box controls showing
 * them in the entry's time zone. The constructor attaches lost-focus and increase/decrease
 * commands to the boxes. Typed text goes through ValidateInputAsValidDateTime and
 * SelectedTimeChange into SetStartTime, SetEndTime or SetDurationTime, which change the entry's
 * interval and then rewrite every affected box through SetCurrentValue. _lastValidDuration is the
 * duration text those setters share, and _isSetUp only becomes true at the end of InitialSetup.
 * For an entry with no end, a timer writes the elapsed time into the duration box until Dispose
 * releases it.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Garlelio.Shared.Timers;
using RenraNix.Commands;
using RenraNix.Controls.Base;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using static Garlelio.Shared.Model.DurationFormat;

namespace RenraNix.Handlers
{
    /// <summary>
    /// Handles both the start/end picker and the duration picker, so one instance can drive all
    /// three boxes of a single entry.
    /// </summary>
    public class StartEndDurationHandler : IStartAndEndTimePickerHandler, IDurationTimePickerHandler, IDisposable
    {
        private readonly TimeEntry _timeEntry;
        private readonly INumberBoxControl _startNumberBox, _endNumberBox, _durationNumberBox;
        private readonly IDurationChangedListener _durationChangedListener;
        private readonly IDateAware _dateAware;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly TimeZoneInfo _entryTimeZone;

        /// <summary>
        /// Created in the constructor but started only by InitialSetup, and only for an entry with
        /// no end; Dispose releases it and sets it to null.
        /// </summary>
        private AppTimer _liveDurationTimer;
        /// <summary>
        /// Static, so ticks from every handler instance run one at a time, not just ticks from the
        /// same instance.
        /// </summary>
        private readonly static Lock _liveDurationTimerLockObject = new();
        /// <summary>
        /// Formatted duration that SetCurrentValue writes into the duration box and parses again
        /// for the listener; each setter updates it before asking for a refresh.
        /// </summary>
        private string _lastValidDuration;
        /// <summary>
        /// Becomes true only at the end of InitialSetup, so validation during setup never takes the
        /// unchanged-duration shortcut.
        /// </summary>
        private bool _isSetUp;

        private ICommand _increaseStartTimeCommand;
        private ICommand _decreaseStartTimeCommand;
        private ICommand _increaseEndTimeCommand;
        private ICommand _decreaseEndTimeCommand;

        /// <summary>
        /// Read from ViewModelBase on every access, so a format changed elsewhere applies to the
        /// next text this handler writes.
        /// </summary>
        private static DurationFormat CurrentDurationFormat => ViewModelBase.DurationFormat;
        private static string CurrentNumberFormat => ViewModelBase.NumberFormat;

        /// <summary>
        /// Each command is created on first access and then reused; the duration box is given the
        /// end-time commands.
        /// </summary>
        public ICommand IncreaseStartTimeCommand => _increaseStartTimeCommand ?? (_increaseStartTimeCommand = new RelayCommand(_ => IncreaseStartTime()));
        public ICommand DecreaseStartTimeCommand => _decreaseStartTimeCommand ?? (_decreaseStartTimeCommand = new RelayCommand(_ => DecreaseStartTime()));
        public ICommand IncreaseEndTimeCommand => _increaseEndTimeCommand ?? (_increaseEndTimeCommand = new RelayCommand(_ => IncreaseEndTime()));
        public ICommand DecreaseEndTimeCommand => _decreaseEndTimeCommand ?? (_decreaseEndTimeCommand = new RelayCommand(_ => DecreaseEndTime()));

        public StartEndDurationHandler(TimeEntry timeEntry,
            IDateAware dateAware,
            INumberBoxControl startControl,
            INumberBoxControl endControl,
            INumberBoxControl durationControl,
            IDispatcherWrapper dispatcherWrapper,
            IDurationChangedListener durationChangedListener = null)
        {
            _timeEntry = timeEntry;
            // The time zone is resolved once here; later workspace changes do not affect this
            // handler.
            _entryTimeZone = timeEntry.GetEntryTimeZone(ViewModelBase.ActiveWorkspace?.workspaceSettings);
            _startNumberBox = startControl;
            _endNumberBox = endControl;
            _durationNumberBox = durationControl;
            _durationChangedListener = durationChangedListener;
            _dateAware = dateAware;
            _dispatcherWrapper = dispatcherWrapper;
            _liveDurationTimer = new AppTimer(LiveDurationTimer_Ticked, null, 1000d);
            InitializeEvents();
        }

        #region Public methods

        /// <summary>
        /// Puts the calculated duration's hours, minutes and seconds on 1900-01-01 and drops any
        /// whole days, so 1 day 2 h 3 min comes back as 02:03:00.
        /// </summary>
        public DateTime? GetDurationTime()
        {
            TimeSpan calculatedDurationForEntry = _timeEntry.GetCalculatedDuration();
            return new DateTime(1900, 01, 01, calculatedDurationForEntry.Hours, calculatedDurationForEntry.Minutes, calculatedDurationForEntry.Seconds);
        }

        /// <summary>
        /// Must run after construction, because before it the boxes hold no text and
        /// _lastValidDuration is null.
        /// </summary>
        public void InitialSetup()
        {
            if (_timeEntry.timeInterval == null)
            {
                return;
            }

            // Start loses its milliseconds before it is shown and before the duration text is
            // built from it.
            _timeEntry.timeInterval.start = _timeEntry.timeInterval.start.GetDateIgnoreMiliseconds();

            SetCurrentValue(TimePickerInput.START_TIME);
            _lastValidDuration = DateTimeUtil.FormatTimeSpan(GetDurationForEntry(_timeEntry), CurrentDurationFormat, CurrentNumberFormat);

            if (_timeEntry.timeInterval.end.HasValue)
            {
                _timeEntry.timeInterval.end = _timeEntry.timeInterval.end.Value.GetDateIgnoreMiliseconds();
                SetCurrentValue(TimePickerInput.END_TIME);
                SetCurrentValue(TimePickerInput.DURATION);
                // Because _isSetUp is still false, the duration text just written is parsed and
                // applied through SetDurationTime, which sets the end to start plus that parsed
                // duration.
                ValidateInputAsValidDateTime(TimePickerInput.DURATION);
            }
            else
            {
                // Running entry: the end box gets a placeholder, and the live timer later
                // overwrites the duration box with the elapsed time.
                _endNumberBox.Text = "-- : --";
                SetCurrentValue(TimePickerInput.DURATION);
                _liveDurationTimer.Start(500);
            }

            _isSetUp = true;
        }

        public void ResetDurationTime()
        {
            if (_timeEntry.timeInterval == null)
            {
                return;
            }

            // A zero span makes the end equal to the start.
            SetDurationTime(TimeSpan.Zero);
        }

        public void SetDurationTime(TimeSpan timeSpan)
        {
            if (_timeEntry.timeInterval == null)
            {
                return;
            }

            // The end is always derived from the start and may be set here even if it was null;
            // for example, a start of 09:00:00 and a span of 1:30:00 give an end of 10:30:00.
            _timeEntry.timeInterval.end = _timeEntry.timeInterval.start + timeSpan.GetTimeIgnoreMilliseconds();
            _lastValidDuration = DateTimeUtil.FormatTimeSpan(timeSpan, CurrentDurationFormat, CurrentNumberFormat);
            SetCurrentValue(TimePickerInput.END_TIME);
            SetCurrentValue(TimePickerInput.DURATION);
        }

        public void SetEndTime(DateTime newDateUtc)
        {
            // Entries without an end ignore end edits entirely, including the arrow commands.
            if (_timeEntry.timeInterval?.end.HasValue != true)
            {
                return;
            }

            // When EqualsByHourAndMinutes matches, the entry stays as it is and only the box text
            // is rewritten from the stored end, which normalises whatever was typed.
            if (_timeEntry.timeInterval.end.Value.EqualsByHourAndMinutes(newDateUtc))
            {
                SetCurrentValue(TimePickerInput.END_TIME);
                return;
            }

            // Both stored times are trimmed with GetDateIgnoreSeconds before the new end is
            // applied, so the day comparison in the static SetEndTime and the resulting duration
            // work on those trimmed values.
            SetSecondsToZeroForStartAndEndTime(this._timeEntry);
            SetEndTime(_timeEntry, newDateUtc, _entryTimeZone);

            TimeSpan duration = this._timeEntry.GetCalculatedDuration();
            _lastValidDuration = DateTimeUtil.FormatTimeSpan(duration, CurrentDurationFormat, CurrentNumberFormat);
            SetCurrentValue(TimePickerInput.END_TIME);
            SetCurrentValue(TimePickerInput.DURATION);
        }

        public void SetStartTime(DateTime newDateUtc)
        {
            // A new start in the same hour and minute only rewrites the box text from the stored
            // start.
            if (_timeEntry.timeInterval == null || _timeEntry.timeInterval.start.EqualsByHourAndMinutes(newDateUtc))
            {
                SetCurrentValue(TimePickerInput.START_TIME);
                return;
            }

            SetSecondsToZeroForStartAndEndTime(_timeEntry);

            // A disabled end box marks a running entry with no end to move, so only the start's
            // date is adjusted; otherwise the end may shift by a day to stay after the start.
            if (!_endNumberBox.IsEnabled)
            {
                SetStartTimeWhenEndTimeIsDisabled(newDateUtc);
            }
            else
            {
                SetStartTimeWhenEndTimeIsEnabled(newDateUtc);
            }
        }

        /// <summary>
        /// Returns whether the box text parsed. On failure the box text is replaced with the
        /// entry's current value; on success the parsed time is applied to the entry.
        /// </summary>
        public bool ValidateInputAsValidDateTime(TimePickerInput timePickerInput)
        {
            INumberBoxControl numberBox = GetNumberBoxControl(timePickerInput);

            if (numberBox == null)
            {
                return false;
            }

            bool validateAsDurationInput = timePickerInput == TimePickerInput.DURATION;
            bool parsedWithoutErrors = DateTimeUtil.TryParseTime(numberBox.Text, timePickerInput, CurrentDurationFormat, out string days, out string hours, out string minutes);

            if (validateAsDurationInput)
            {
                // Skip if duration isn't changed, but validation is done. (fix for too many updates of duration)
                if (_isSetUp && DateTimeUtil.FormatTimeSpan(GetDurationForEntry(_timeEntry), CurrentDurationFormat, CurrentNumberFormat) == numberBox.Text)
                {
                    return parsedWithoutErrors;
                }
            }

            // Bad input is not kept: SetCurrentValue writes back the last good value for that box.
            if (!parsedWithoutErrors)
            {
                SetCurrentValue(timePickerInput);
            }
            else
            {
                // The parsed days, hours and minutes strings are combined into a single span
                // before they are applied.
                TimeSpan tSpan = DateTimeUtil.ConvertStringToTimeSpan(days, hours, minutes);

                SelectedTimeChange(tSpan, timePickerInput);
            }

            return parsedWithoutErrors;
        }

        public void Refresh()
        {
            SetCurrentValue(TimePickerInput.START_TIME);
            SetCurrentValue(TimePickerInput.END_TIME);
            SetCurrentValue(TimePickerInput.DURATION);
        }

        public void Dispose()
        {
            _liveDurationTimer?.Dispose();
            _liveDurationTimer = null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each box is wired only if it was supplied, so a handler can serve a view that shows only
        /// some of the three controls.
        /// </summary>
        private void InitializeEvents()
        {
            if (_endNumberBox != null)
            {
                _endNumberBox.LostFocusCommand = new RelayCommand(new Action<object>((_) =>
                {
                    this.ValidateInputAsValidDateTime(TimePickerInput.END_TIME);
                }));
                _endNumberBox.IncreaseCommand = IncreaseEndTimeCommand;
                _endNumberBox.DecreaseCommand = DecreaseEndTimeCommand;
            }

            if (_startNumberBox != null)
            {
                _startNumberBox.LostFocusCommand = new RelayCommand(new Action<object>((_) =>
                {
                    this.ValidateInputAsValidDateTime(TimePickerInput.START_TIME);
                }));
                _startNumberBox.IncreaseCommand = IncreaseStartTimeCommand;
                _startNumberBox.DecreaseCommand = DecreaseStartTimeCommand;
            }

            if (_durationNumberBox != null)
            {
                _durationNumberBox.LostFocusCommand = new RelayCommand(new Action<object>((_) =>
                {
                    this.ValidateInputAsValidDateTime(TimePickerInput.DURATION);
                }));
                // The duration arrows step the end time by a minute, which changes the duration by
                // the same minute.
                _durationNumberBox.IncreaseCommand = IncreaseEndTimeCommand;
                _durationNumberBox.DecreaseCommand = DecreaseEndTimeCommand;
            }
        }

        /// <summary>
        /// Builds the text for one box from the entry, converted to the entry zone for start and
        /// end, and writes it only when that box exists. With no end, END_TIME formats the
        /// converted DateTime default.
        /// </summary>
        private void SetCurrentValue(TimePickerInput pickerInput)
        {
            string newText = string.Empty;

            switch (pickerInput)
            {
                case TimePickerInput.START_TIME:
                    newText = TimeZoneUtil.ConvertFromUtc(_timeEntry.timeInterval.start, _entryTimeZone).ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture);
                    break;
                case TimePickerInput.END_TIME:
                    newText = TimeZoneUtil.ConvertFromUtc(_timeEntry.timeInterval.end.GetValueOrDefault(), _entryTimeZone).ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture);
                    break;
                case TimePickerInput.DURATION:

                    // Duration text comes from _lastValidDuration and is never recomputed here, so
                    // callers update that field first.
                    newText = _lastValidDuration;
                    if (_durationChangedListener != null)
                    {
                        // The parse result is discarded; the listener receives whatever span the
                        // parsed parts convert to.
                        _ = DateTimeUtil.TryParseTime(_lastValidDuration, pickerInput, CurrentDurationFormat, out string days, out string hours, out string minutes);
                        _durationChangedListener.OnDurationChanged(DateTimeUtil.ConvertStringToTimeSpan(days, hours, minutes));
                    }
                    break;
                default:
                    break;
            }

            INumberBoxControl numberBox = GetNumberBoxControl(pickerInput);

            if (numberBox != null)
            {
                numberBox.Text = newText;
            }
        }

        /// <summary>
        /// Used for a running entry: places the typed time of day on a date that is not in the
        /// future relative to now in the entry zone, and moves the date selector when the date
        /// changes.
        /// </summary>
        private void SetStartTimeWhenEndTimeIsDisabled(DateTime newStartTimeUtc)
        {
            DateTime entryStartTimeConverted = TimeZoneUtil.ConvertFromUtc(newStartTimeUtc, _entryTimeZone);
            DateTime nowConverted = TimeZoneUtil.ConvertFromUtc(DateTime.UtcNow, _entryTimeZone);

            // Whole calendar days between today and the new start's date, both taken in the entry
            // zone; any value other than 0 or 1 keeps the new start as given.
            double numberOfDaysDifference = (nowConverted.Date - entryStartTimeConverted.Date).TotalDays;

            // This calculates date of the new start time according to local time and timezone
            if (numberOfDaysDifference == 0)
            {
                // For example, at 10:00 today a new start of 14:00 today would lie in the future,
                // so it moves to 14:00 yesterday.
                if (entryStartTimeConverted.TimeOfDay > nowConverted.TimeOfDay)
                {
                    // This uses the entry zone's date and keeps the local time of day of the new
                    // start.
                    _timeEntry.timeInterval.start = TimeZoneUtil.ConvertToUtc(entryStartTimeConverted.AddDays(-1), _entryTimeZone);
                    _dateAware.SelectedDate = TimeZoneUtil.ConvertFromUtc(_timeEntry.timeInterval.start, _entryTimeZone);
                }
                else
                {
                    _timeEntry.timeInterval.start = newStartTimeUtc;
                }
            }
            else if (numberOfDaysDifference == 1)
            {
                // For example, at 10:00 today a new start of 08:00 yesterday moves to 08:00 today,
                // because that moment has already passed.
                if (entryStartTimeConverted.TimeOfDay <= nowConverted.TimeOfDay)
                {
                    _timeEntry.timeInterval.start = TimeZoneUtil.ConvertToUtc(entryStartTimeConverted.AddDays(1), _entryTimeZone);
                    _dateAware.SelectedDate = TimeZoneUtil.ConvertFromUtc(_timeEntry.timeInterval.start, _entryTimeZone);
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

        private void SetStartTimeWhenEndTimeIsEnabled(DateTime newStartTimeUtc)
        {
            SetStartTime(_timeEntry, newStartTimeUtc, _entryTimeZone);
            // The duration is taken straight from end minus start after the static SetStartTime
            // has moved the end if needed.
            _lastValidDuration = DateTimeUtil.FormatTimeSpan(_timeEntry.timeInterval.end.GetValueOrDefault() - _timeEntry.timeInterval.start, CurrentDurationFormat, CurrentNumberFormat);
            SetCurrentValue(TimePickerInput.START_TIME);
            SetCurrentValue(TimePickerInput.END_TIME);
            SetCurrentValue(TimePickerInput.DURATION);
        }

        /// <summary>
        /// Puts the parsed hours and minutes on the entry-zone calendar date of the end (for
        /// END_TIME with an end) or of the start, so typing 14:30 keeps that date; whole days in
        /// the span are dropped, and seconds are kept only for DURATION.
        /// </summary>
        private void SelectedTimeChange(TimeSpan timeSpan, TimePickerInput timePickerInput)
        {
            // A running entry has no end, so its end edits use the start's date.
            DateTime baseTimeUtc = timePickerInput == TimePickerInput.END_TIME && _timeEntry.timeInterval.end.HasValue
                ? _timeEntry.timeInterval.end.Value
                : _timeEntry.timeInterval.start;

            // Convert base time to entry timezone to use correct date
            DateTime baseTimeConverted = TimeZoneUtil.ConvertFromUtc(baseTimeUtc, _entryTimeZone);

            DateTime converted = new(
                baseTimeConverted.Year,
                baseTimeConverted.Month,
                baseTimeConverted.Day,
                timeSpan.Hours,
                timeSpan.Minutes,
                timePickerInput == TimePickerInput.DURATION ? timeSpan.Seconds : 0);

            // Convert back to UTC
            converted = TimeZoneUtil.ConvertToUtc(converted, _entryTimeZone);

            switch (timePickerInput)
            {
                case TimePickerInput.START_TIME:
                    SetStartTime(converted);
                    break;
                case TimePickerInput.END_TIME:
                    SetEndTime(converted);
                    break;
                case TimePickerInput.DURATION:
                    SetDurationTime(timeSpan);
                    break;
                default:
                    break;
            }
        }

        private INumberBoxControl GetNumberBoxControl(TimePickerInput timePickerInput)
        {
            return timePickerInput switch
            {
                TimePickerInput.START_TIME => _startNumberBox,
                TimePickerInput.END_TIME => _endNumberBox,
                TimePickerInput.DURATION => _durationNumberBox,
                _ => null,
            };
        }

        #endregion

        #region Private Command methods

        /// <summary>
        /// Steps one minute forward and clears the seconds with GetDateIgnoreSeconds, so 09:15:42
        /// becomes 09:16:00 before it goes through the public SetStartTime.
        /// </summary>
        private void IncreaseStartTime()
        {
            DateTime startTime = _timeEntry.timeInterval.start.AddMinutes(1);
            startTime = startTime.GetDateIgnoreSeconds();

            this.SetStartTime(startTime);
        }

        /// <summary>
        /// Same as IncreaseStartTime but one minute back, so 09:15:42 becomes 09:14:00.
        /// </summary>
        private void DecreaseStartTime()
        {
            DateTime startTime = _timeEntry.timeInterval.start.AddMinutes(-1);
            startTime = startTime.GetDateIgnoreSeconds();

            this.SetStartTime(startTime);
        }

        /// <summary>
        /// For an entry with no end, the public SetEndTime returns without making changes.
        /// </summary>
        private void IncreaseEndTime()
        {
            DateTime endTime = _timeEntry.timeInterval.end.GetValueOrDefault().AddMinutes(1);
            endTime = endTime.GetDateIgnoreSeconds();

            this.SetEndTime(endTime);
        }

        private void DecreaseEndTime()
        {
            DateTime endTime = _timeEntry.timeInterval.end.GetValueOrDefault().AddMinutes(-1);
            endTime = endTime.GetDateIgnoreSeconds();

            this.SetEndTime(endTime);
        }

        #endregion

        /// <summary>
        /// Runs on the timer's thread under the shared lock and writes the elapsed time since the
        /// start through the dispatcher onto the application's UI thread. It always uses the FULL
        /// duration format, and any exception is swallowed so a failed tick simply ends.
        /// </summary>
        private void LiveDurationTimer_Ticked(object state)
        {
            using var _ = _liveDurationTimerLockObject.EnterScope();
            try
            {
                if (_timeEntry == null || _timeEntry.timeInterval == null)
                {
                    return;
                }

                TimeSpan duration = DateTime.UtcNow - _timeEntry.timeInterval.start;
                _dispatcherWrapper.Invoke(Application.Current, () =>
                {
                    return _durationNumberBox.Text = DateTimeUtil.FormatTimeSpan(duration, DurationFormat.FULL, CurrentNumberFormat);
                });
            }
            catch
            {
                return;
            }
        }

        #region Internal Static

        /// <summary>
        /// Compares times of day in the entry zone and moves the end by one day when the new start
        /// crosses the end's time of day. For example, start 09:00 and end 17:00 on one day with a
        /// new start of 18:00 move the end to 17:00 the next day. Start 22:00 and end 02:00 the
        /// next day with a new start of 01:00 on the first day pull the end back to 02:00 that day.
        /// </summary>
        internal static void SetStartTime(TimeEntry timeEntry, DateTime startTimeUtc, TimeZoneInfo timeZone)
        {
            DateTime endTime = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.end.GetValueOrDefault(), timeZone);
            DateTime startTime = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.start, timeZone);
            DateTime newStartTime = TimeZoneUtil.ConvertFromUtc(startTimeUtc, timeZone);
            bool isOldTimeBeforeEnd = startTime.TimeOfDay <= endTime.TimeOfDay;
            bool isNewTimeBeforeEnd = newStartTime.TimeOfDay <= endTime.TimeOfDay;

            if (isNewTimeBeforeEnd != isOldTimeBeforeEnd)
            {
                if (isNewTimeBeforeEnd)
                {
                    // The end moves back only if that still leaves it at or after the new start.
                    if (timeEntry.timeInterval.end.Value.AddDays(-1) - startTimeUtc >= TimeSpan.Zero)
                    {
                        timeEntry.timeInterval.end = timeEntry.timeInterval.end.Value.AddDays(-1);
                    }
                }
                else
                {
                    // The end moves forward only if the new start has reached or passed it.
                    if (timeEntry.timeInterval.end.Value - startTimeUtc <= TimeSpan.Zero)
                    {
                        timeEntry.timeInterval.end = timeEntry.timeInterval.end.Value.AddDays(1);
                    }
                }
            }

            timeEntry.timeInterval.start = startTimeUtc;
        }

        /// <summary>
        /// Adjusts the new end instead of the stored one so that it stays after the start. For
        /// example, with start 22:00 and end 23:00, a new end of 01:00 on the same date becomes
        /// 01:00 the next day, a 3 h entry. With start 22:00 and end 01:00 the next day, a new end
        /// of 23:00 on that next day is pulled back to 23:00 on the first day.
        /// </summary>
        internal static void SetEndTime(TimeEntry timeEntry, DateTime endTimeUtc, TimeZoneInfo timeZone)
        {
            DateTime endTime = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.end.GetValueOrDefault(), timeZone);
            DateTime startTime = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.start, timeZone);
            DateTime newEndTime = TimeZoneUtil.ConvertFromUtc(endTimeUtc, timeZone);
            bool isOldTimeEqualOrAfterStart = endTime.TimeOfDay >= startTime.TimeOfDay;
            bool isNewTimeEqualOrAfterStart = newEndTime.TimeOfDay >= startTime.TimeOfDay;

            if (isNewTimeEqualOrAfterStart != isOldTimeEqualOrAfterStart)
            {
                if (isNewTimeEqualOrAfterStart)
                {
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
        /// Does nothing for a null entry or interval; the end is trimmed only when it exists.
        /// </summary>
        internal static void SetSecondsToZeroForStartAndEndTime(TimeEntry timeEntry)
        {
            if (timeEntry == null || timeEntry.timeInterval == null)
            {
                return;
            }

            timeEntry.timeInterval.start = timeEntry.timeInterval.start.GetDateIgnoreSeconds();

            if (timeEntry.timeInterval.end.HasValue)
            {
                timeEntry.timeInterval.end = timeEntry.timeInterval.end.Value.GetDateIgnoreSeconds();
            }
        }

        /// <summary>
        /// Gives zero for a null entry or interval and uses GetDuration when there is an end. For a
        /// running entry both times lose their milliseconds first, so a start of 10:00:00.2 at
        /// 10:05:30.7 gives 00:05:30.
        /// </summary>
        internal static TimeSpan GetDurationForEntry(TimeEntry timeEntry)
        {
            if (timeEntry == null || timeEntry.timeInterval == null)
            {
                return TimeSpan.Zero;
            }

            if (timeEntry.timeInterval.end.HasValue)
            {
                return timeEntry.GetDuration();
            }

            return DateTime.UtcNow.GetDateIgnoreMiliseconds() - timeEntry.timeInterval.start.GetDateIgnoreMiliseconds();
        }

        #endregion
    }
}
