/*
 * Holds whether breaks are enabled and the default entities used for break entries.
 */
using System;
using Garlelio.Shared.JsonConverters;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class BreakSettings
    {
        [JsonCustom]
        public bool breaksEnabled { get; set; }
        public DefaultBreakEntities defaultBreakEntities { get; set; }
    }
}
