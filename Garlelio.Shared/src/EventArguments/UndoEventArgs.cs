/*
 * Event data pairing an entry action with the time entries it applies to, for undoing that action.
 * Both are stored as given and are read-only.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.EventArguments
{
    public class UndoEventArgs : EventArgs
    {
        public UndoEventArgs(EntryAction entryAction, List<TimeEntry> entries)
        {
            EntryAction = entryAction;
            Entries = entries;
        }

        public EntryAction EntryAction { get; }
        public List<TimeEntry> Entries { get; }
    }
}
