/*
 * Holds the approval on/off flag and the approval period, which is stored as a raw string and
 * mapped to the ApprovalPeriod enum when read.
 */
using System;
using Garlelio.Shared.Enums;
using Garlelio.Shared.JsonConverters;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class ApprovalSettings
    {
        [NonSerialized]
        public const string WEEKLY = "WEEKLY";
        [NonSerialized]
        public const string SEMI_MONTHLY = "SEMI_MONTHLY";
        [NonSerialized]
        public const string MONTHLY = "MONTHLY";

        [JsonCustom]
        public bool approvalEnabled { get; set; }
        public string approvalPeriod { get; set; }

        /// <summary>
        /// The match is case-sensitive, and any other string maps to WEEKLY, including null, empty
        /// or "monthly" in lower case.
        /// </summary>
        public ApprovalPeriod ApprovalPeriodType => approvalPeriod switch
        {
            SEMI_MONTHLY => ApprovalPeriod.SEMI_MONTHLY,
            MONTHLY => ApprovalPeriod.MONTHLY,
            _ => ApprovalPeriod.WEEKLY
        };
    }
}
