using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Handlers.Interfaces
{
    /// <summary>
    /// Starts and stops the auto tracker at the daily times of the auto-tracker settings.
    /// </summary>
    public interface IAutoLoggingHandler : ITimeTrackerViewModelAware
    {
        IAutoTrackerViewModel AutoTrackerViewModel { get; set; }

        bool TryScheduleAutoLoggingTimers ();
        void StopAutoLoggingTimers ();
    }
}
