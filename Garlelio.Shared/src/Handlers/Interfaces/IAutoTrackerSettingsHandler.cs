/*
 * Contract for reading and replacing the stored auto-tracker settings record.
 */
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Handlers.Interfaces
{
    public interface IAutoTrackerSettingsHandler
    {
        GarlelioAutoTracker GetSettings();
        void SaveSettings(GarlelioAutoTracker garlelioAutoTracker);
    }
}
