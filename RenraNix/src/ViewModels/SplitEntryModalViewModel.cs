/*
 * Lets the user choose a point inside a time entry at which to split it. A slider counts minutes
 * from the start, and a time picker shows the same moment. The constructor converts start and end
 * from UTC into the entry's time zone with seconds dropped, and sizes the slider to the entry's
 * length. The first split point is the midpoint, or the next midnight when the entry spans a day
 * or more. SplitValue and SplitTime update each other through SetSplitTime, and equality checks
 * stop that loop. On OK, SplitTimeUTC converts the choice back to UTC, keeps it at least one
 * minute inside either end, and passes it to the split handler.
 */
using Garlelio.Shared;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace RenraNix.ViewModels
{
    public class SplitEntryModalViewModel : ModalViewModelBase<SplitEventArgs>
    {
        #region Fields
        /// <summary>
        /// The minimum gap, in minutes, kept between the split point and either end of the entry.
        /// </summary>
        private const int TIME_OFFSET_MINUTES = 1;

        private readonly DateTime _originalStartTime;
        private readonly DateTime _minSplitTime;
        private readonly DateTime _originalEndTime;
        private readonly DateTime _maxSplitTime;
        private readonly TimeEntry _entry;
        private readonly ISplitEntryHandler _splitEntryHandler;
        /// <summary>
        /// True when the local span is 24 hours or more. It shows the "+N" day badge and switches
        /// SetSplitTime to its day-rollover handling for picker input.
        /// </summary>
        private readonly bool _entryDurationIsMoreThanOneDay;

        private double _splitValue;
        private double _sliderMaximum;
        private double _sliderMinimum;
        private string? _numberOfDays;
        private DateTime _splitTime;
        #endregion

        #region Public properties
        public string StartTime => TimeZoneUtil.ConvertFromUtc(_entry.timeInterval.start, _entry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings)).ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture);

        public string EndTime => TimeZoneUtil.ConvertFromUtc(_entry.timeInterval.end!.Value, _entry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings)).ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture);

        /// <summary>
        /// Adds right spacing only while the day-count badge beside the end time is visible.
        /// </summary>
        public Thickness EndTimeGridMargin => _entryDurationIsMoreThanOneDay ? new Thickness(0, 0, 10, 0) : new Thickness(0);

        public Visibility NumberOfDaysVisibility => _entryDurationIsMoreThanOneDay ? Visibility.Visible : Visibility.Collapsed;

        public DateTime SplitTimeUTC
        {
            get
            {
                // Example: for an entry from 09:00 to 09:10 UTC, a choice of 09:00:30 is moved up
                // to 09:01, and 09:09:30 is moved down to 09:09. This keeps both halves non-empty.
                var utcTime = TimeZoneUtil.ConvertToUtc(SplitTime, _entry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings));
                if (utcTime - _entry.timeInterval.start < TimeSpan.FromMinutes(TIME_OFFSET_MINUTES))
                    utcTime = _entry.timeInterval.start.AddMinutes(TIME_OFFSET_MINUTES);

                if (_entry.timeInterval.end!.Value - utcTime < TimeSpan.FromMinutes(TIME_OFFSET_MINUTES))
                    utcTime = _entry.timeInterval.end.Value.AddMinutes(-TIME_OFFSET_MINUTES);

                return utcTime;
            }
        }

        public double SliderMaximum
        {
            get => _sliderMaximum;
            set => SetProperty(ref _sliderMaximum, value, nameof(SliderMaximum));
        }
        public double SliderMinimum
        {
            get => _sliderMinimum;
            set => SetProperty(ref _sliderMinimum, value, nameof(SliderMinimum));
        }

        /// <summary>
        /// The slider position is minutes after the local start, with seconds dropped. The range is
        /// 0 to SliderMaximum.
        /// </summary>
        public double SplitValue
        {
            get => _splitValue;
            set
            {
                //We need to prevent the slider being on it's left-most or right-most values
                //so we are setting it + 1 or -1 value if needed.
                if (value == SliderMinimum)
                    value = SliderMinimum + 1;

                if (value == SliderMaximum)
                    value = SliderMaximum - 1;

                _splitValue = (int)value;
                OnPropertyChanged("SplitValue");

                // If the hour and minute already match SplitTime, the method stops here. This ends
                // the loop in which SetSplitTime sets SplitValue again.
                var timeSpan = _originalStartTime.AddMinutes(_splitValue);
                if (timeSpan.EqualsByHourAndMinutes(SplitTime))
                    return;

                SetSplitTime(timeSpan, false);
            }
        }
        public DateTime SplitTime
        {
            get => _splitTime;
            // Setting the property from a binding counts as picker input, so it takes the
            // day-rollover path for long entries.
            set => SetSplitTime(value);
        }

        public string? NumberOfDays
        {
            get => _numberOfDays;
            set => SetProperty(ref _numberOfDays, value, nameof(NumberOfDays));
        }
        #endregion

        #region Constructors
        public SplitEntryModalViewModel(TimeEntry entry, ISplitEntryHandler splitEntryHandler)
        {
            ArgumentNullException.ThrowIfNull(entry, nameof(entry));
            ArgumentNullException.ThrowIfNull(splitEntryHandler, nameof(splitEntryHandler));

            // Two minutes is the least that leaves a valid point one minute from each end. The
            // check uses the raw duration, before seconds are dropped below.
            if (entry.GetDuration() < TimeSpan.FromMinutes(2))
                throw new InvalidDataException($"Split entry duration must be minimum {2} minutes.");

            _entry = entry;
            _splitEntryHandler = splitEntryHandler;
            _originalStartTime = TimeZoneUtil.ConvertFromUtc(entry.timeInterval.start.GetDateIgnoreSeconds(), _entry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings));
            _originalEndTime = TimeZoneUtil.ConvertFromUtc(entry.timeInterval.end!.Value.GetDateIgnoreSeconds(), _entry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings));

            // Example: a local span from 22:30 to 23:45 on the next day is 25h15m. Days is 1, the
            // slider maximum is 1515, the badge reads "+1", and the first split is at the midnight
            // between the two days.
            var difference = _originalEndTime - _originalStartTime;                    
            _minSplitTime = _originalStartTime.AddMinutes(TIME_OFFSET_MINUTES);
            _maxSplitTime = _originalEndTime.AddMinutes(-TIME_OFFSET_MINUTES);

            SliderMinimum = 0;
            SliderMaximum = (int)difference.TotalMinutes;

            _entryDurationIsMoreThanOneDay = difference.Days > 0;
            if (_entryDurationIsMoreThanOneDay)
                SetSplitTime(_originalStartTime.AddDays(1).Date, false);
            else
                SetSplitTime(_originalStartTime.AddMinutes(difference.TotalMinutes / 2), false);

            if (_entryDurationIsMoreThanOneDay)
                NumberOfDays = $"+{difference.Days}";
        }
        #endregion

        #region Protected methods
        protected override async Task<DialogResult<SplitEventArgs>> GetOkModalResult()
        {
            try
            {
                // Any exception from the handler is caught and becomes a result with a null
                // payload, so OK never throws from here.
                return new(await _splitEntryHandler.SplitTimeEntryAsync(_entry, SplitTimeUTC));
            }
            catch
            {
                return new(null);
            }
        }

        protected override bool IsOkButtonEnabled() => true;
        #endregion

        #region Private methods
        /// <summary>
        /// For picker input on an entry spanning days, only the time of day counts. A time later
        /// than the start's time of day is put on the start's date. Any other time keeps its given
        /// date. If the result falls outside the allowed range, it moves to the day after the
        /// start. In every other case, an out-of-range value is rejected by restoring the previous
        /// split time.
        /// </summary>
        private void SetSplitTime(DateTime splitTime, bool triggeredFromNumberBoxControl = true)
        {
            var previousValue = _splitTime;
            _splitTime = splitTime;
            if (triggeredFromNumberBoxControl && _entryDurationIsMoreThanOneDay)
            {
                // Example: the start is 22:30 on day D and the end is 23:45 on D+1. Picking 23:00
                // gives D 23:00. Picking 08:00 keeps its date, and if that is out of range it
                // becomes D+1 08:00.
                if (splitTime.TimeOfDay > _originalStartTime.TimeOfDay)
                    _splitTime = DateTimeUtil.CombineDateAndTimeSpan(_originalStartTime.Date, splitTime.TimeOfDay, false);
                else
                    _splitTime = splitTime;

                if (_splitTime < _minSplitTime || _splitTime > _maxSplitTime)
                    _splitTime = DateTimeUtil.CombineDateAndTimeSpan(_originalStartTime.Date.AddDays(1), splitTime.TimeOfDay, false);
            }
            else
            {
                if (_splitTime < _minSplitTime)
                    _splitTime = previousValue;

                if (_splitTime > _maxSplitTime)
                    _splitTime = previousValue;
            }

            OnPropertyChanged("SplitTime");

            // The slider is set only when its minute count differs. Otherwise, SplitValue would
            // call back into this method again.
            var splitValue = (int)(_splitTime - _originalStartTime).TotalMinutes;
            if (splitValue == SplitValue)
                return;

            SplitValue = splitValue;
        }
        #endregion
    }
}
