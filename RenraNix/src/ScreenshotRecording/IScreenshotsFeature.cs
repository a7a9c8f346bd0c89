/*
 * Declares starting and stopping screenshot capture, reacting to timer start changes, and syncing
 * stored screenshots with the server.
 */
using RenraNix.Handlers.Interfaces;

using System.Threading.Tasks;

namespace RenraNix.ScreenshotRecording
{
    public interface IScreenshotsFeature : ITimeTrackerViewModelAware
    {
        bool IsScreenshotsTimerRunning { get; }
        void HandleScreenshotsOnStartedChanged (bool isStarted);
        /// <summary>
        /// Takes the entry id used so far and the real time entry id.
        /// </summary>
        Task ReplaceEntityIdForTemporaryDbItemsWithRealEntityIdAsync (string entryId, string realTimeEntryId);
        void StartTakingScreenshots ();
        void StopTakingScreenshots ();
        Task SyncAllScreenshotsFromDbWithServerAsync ();
    }
}
