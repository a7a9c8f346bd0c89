/*
 * Holds a duration typed into a text box as a TimeSpan and turns it into a UTC point in time that
 * lies that far ahead of now. Losing focus, and any programmatic set, parses the text. A valid
 * value is stored and the text is rewritten in the configured duration and number formats. An
 * invalid value resets both the text and the stored span to zero. GetDurationTime reads only the
 * stored span, so it reflects the last successful parse, not any unparsed text.
 */
using System;
using System.Windows.Controls;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;

namespace RenraNix.Handlers
{
    public class DurationTimePickerHandler : IDurationTimePickerHandler
    {
        private readonly TextBox _durationTextBox;
        /// <summary>
        /// Last successfully parsed duration, or zero after a reset. This is what GetDurationTime
        /// adds to the current time.
        /// </summary>
        private TimeSpan _durationTimeSpan;

        private static DurationFormat CurrentDurationFormat => ViewModelBase.DurationFormat;

        private static string CurrentNumberFormat => ViewModelBase.NumberFormat;

        private TimeZoneInfo ApplicationTimeZone => TimeZoneUtil.TimeZone;

        public DurationTimePickerHandler(TextBox totalTimeTextBox)
        {
            _durationTextBox = totalTimeTextBox;
            InitializeEvents();
        }

        #region Events

        private void InitializeEvents()
        {
            // Without a text box, no handler is attached, so the stored span stays at its default
            // of zero unless set elsewhere.
            if (_durationTextBox == null)
                return;

            _durationTextBox.LostFocus += (s, e) =>
            {
                ValidateInputAsValidDateTime(TimePickerInput.DURATION);
            };
        }

        #endregion
        #region IDurationTimePickerHandler

        public DateTime? GetDurationTime()
        {
            // The offset is added to wall-clock time in the application time zone and then
            // converted back to UTC, rather than being added to UtcNow directly.
            var dateTimeNow = TimeZoneUtil.ConvertFromUtc(DateTime.UtcNow, ApplicationTimeZone);
            // Whole TotalHours is used instead of Hours so spans over a day keep their days. For
            // example, 1 day 2:30:00 gives TotalHours 26.5, so 26 hours are added, then 30
            // minutes.
            dateTimeNow = dateTimeNow.AddHours((int)_durationTimeSpan.TotalHours);
            dateTimeNow = dateTimeNow.AddMinutes(_durationTimeSpan.Minutes);

            var durationTime = dateTimeNow.AddSeconds(_durationTimeSpan.Seconds);
            return TimeZoneUtil.ConvertToUtc(durationTime, ApplicationTimeZone);
        }

        public void ResetDurationTime()
        {
            if (_durationTextBox == null)
                return;

            // The text shows zero in the current display format, so the box and the stored span
            // stay in step.
            _durationTextBox.Text = DateTimeUtil.FormatTimeSpan(TimeSpan.Zero, ViewModelBase.DurationFormat, ViewModelBase.NumberFormat);
            _durationTimeSpan = TimeSpan.Zero;
        }

        public void SetDurationTime(TimeSpan timeSpan)
        {
            // Writes unpadded hours:minutes:seconds, for example "26:5:0", and lets validation
            // parse it and reformat it into the display format.
            _durationTextBox.Text = $"{(int)timeSpan.TotalHours}:{timeSpan.Minutes}:{timeSpan.Seconds}";
            ValidateInputAsValidDateTime(TimePickerInput.DURATION);
        }

        public bool ValidateInputAsValidDateTime(TimePickerInput timePickerInput)
        {
            // Parsing always uses the DURATION input kind and the current duration format.
            var isValid = DateTimeUtil.TryParseTime(_durationTextBox.Text, TimePickerInput.DURATION, CurrentDurationFormat, out var hour, out var minutes, out var seconds);
            if (!isValid)
            {
                // Failed input is not kept: the text and the span both return to zero, and false
                // is returned.
                ResetDurationTime();
                return isValid;
            }

            _durationTimeSpan = DateTimeUtil.ConvertStringToTimeSpan(hour, minutes, seconds);
            // Rewrites the accepted value in canonical form, so later edits start from formatted
            // text.
            _durationTextBox.Text = DateTimeUtil.FormatTimeSpan(_durationTimeSpan, CurrentDurationFormat, CurrentNumberFormat);

            return isValid;
        }

        #endregion
    }
}
