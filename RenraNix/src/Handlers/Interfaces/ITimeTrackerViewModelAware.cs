/*
 * Gives implementers a settable time-tracker view model reference; many of the handler interfaces
 * here inherit it.
 */
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Handlers.Interfaces
{
    public interface ITimeTrackerViewModelAware
    {
        ITimeTrackerViewModel TimeTrackerViewModel { get; set; }
    }
}
