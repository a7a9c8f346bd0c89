/*
 * Event data for the outcome of splitting one time entry. It holds either an explicit result with
 * up to two pieces or, through the list constructor, a success with every piece.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using System;

namespace Garlelio.Shared.EventArguments
{
    public class SplitEventArgs : EventArgs
    {
        public SplitEventArgs(TimeEntry originalEntry, SplitResult splitResult, TimeEntry splitEntry1 = null, TimeEntry splitEntry2 = null)
        {
            OriginalEntry = originalEntry;
            SplitEntry1 = splitEntry1;
            SplitEntry2 = splitEntry2;
            SplitResult = splitResult;
        }

        /// <summary>
        /// SplitEntry1 and SplitEntry2 take the first two list items, or null when the list is null
        /// or shorter.
        /// </summary>
        public SplitEventArgs(TimeEntry originalEntry, List<TimeEntry> splittedEntries, DateTime splitAt)
            : this(originalEntry, SplitResult.SUCCESS, splittedEntries?.ElementAtOrDefault(0), splittedEntries?.ElementAtOrDefault(1))
        {
            SplittedEntries = splittedEntries;
        }

        public TimeEntry OriginalEntry { get; }
        /// <summary>
        /// Every entry the split produced, in order.
        /// </summary>
        public List<TimeEntry> SplittedEntries { get; }
        public TimeEntry SplitEntry1 { get; }
        public TimeEntry SplitEntry2 { get; }
        public SplitResult SplitResult { get; }
        /// <summary>
        /// This is the only settable member, so handlers can attach extra result information after
        /// construction.
        /// </summary>
        public object ResultInfoObject { get; set; }
    }
}
