/*
 * Groups a period's day entries, with its start and end, and formats its total span.
 */
using System;
using System.Collections.Generic;
using Garlelio.Shared.Helpers;

namespace Garlelio.Shared.Model
{
   
    public class PeriodEntry
    {
        private readonly DurationFormat _durationFormat;
        private readonly string _numberFormat;

        /// <summary>
        /// The formats are fixed here and are used by DisplaySpan on every read.
        /// </summary>
        public PeriodEntry(DurationFormat durationFormat, string numberFormat)
        {
            _durationFormat = durationFormat;
            _numberFormat = numberFormat;
        }

        /// <summary>
        /// Null until assigned. The constructor does not create the list.
        /// </summary>
        public List<DayEntry> days { get; set; }
        public DateTime End { get; set; }
        public TimeSpan span { get; set; }
        public DateTime Start { get; set; }
        public string title { get; set; }
        /// <summary>
        /// A flag that marks the period as not synchronized.
        /// </summary>
        public bool IsNotSynchronizedPeriod { get; set; }
        public string DisplaySpan => DateTimeUtil.FormatTimeSpan(span, _durationFormat, _numberFormat);
    }
}
