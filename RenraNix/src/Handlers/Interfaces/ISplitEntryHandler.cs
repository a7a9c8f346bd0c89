/*
 * Declares splitting a time entry at a DateTime into a SplitEventArgs result, and undoing a split
 * from those args with a bool result.
 */
using System;
using System.Threading.Tasks;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Model;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Handlers.Interfaces
{
    public interface ISplitEntryHandler : ITimeTrackerViewModelAware
    {
        Task<SplitEventArgs> SplitTimeEntryAsync (TimeEntry originalEntry, DateTime splitAt);
        Task<bool> UndoSplitAsync (SplitEventArgs args);
    }
}
