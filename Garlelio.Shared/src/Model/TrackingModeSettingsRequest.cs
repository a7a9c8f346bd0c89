/*
 * Carries a single timeTrackingManual flag for the tracking mode settings.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class TrackingModeSettingsRequest
    {
        public bool timeTrackingManual { get; set; }
    }
}
