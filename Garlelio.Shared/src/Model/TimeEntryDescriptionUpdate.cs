/*
 * Carries a single description string as a serializable update.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class TimeEntryDescriptionUpdate
    {
        public string description { get; set; }
    }
}
