/*
 * Holds two time-off flags: whether it is active and whether regular users can see other users'
 * time off.
 */
using Garlelio.Shared.JsonConverters;

namespace Garlelio.Shared.Model
{
    public class TimeOff
    {
        [JsonCustom]
        public bool active { get; set; }

        [JsonCustom]
        public bool regularUserCanSeeOtherUsersTimeOff { get; set; }
    }
}
