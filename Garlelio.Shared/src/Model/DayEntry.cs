/*
 * Groups one day's time entries and formats their total span using the duration and number formats
 * fixed when the object is built.
 */
using Garlelio.Shared.Helpers;
using System.Collections.Generic;
using System;

namespace Garlelio.Shared.Model
{
    public class DayEntry
    {
        private readonly DurationFormat _durationFormat;
        private readonly string _numberFormat;

        public DayEntry(DurationFormat durationFormat, string numberFormat)
        {
            _durationFormat = durationFormat;
            _numberFormat = numberFormat;
        }

        public DateTime Date { get; set; }
        /// <summary>
        /// Recomputed on every read, so it always reflects the current Span.
        /// </summary>
        public string DisplaySpan => DateTimeUtil.FormatTimeSpan(Span, _durationFormat, _numberFormat);

        public List<TimeEntryContainer> Entries { get; set; }
        public TimeSpan Span { get; set; }
        public string Title { get; set; }
    }
}
