/*
 * A serializable record of one analytics event, carrying app, device, session, user and workspace
 * context.
 */
using System;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class DataAnalytics : BaseModel
    {
        /// <summary>
        /// The @ prefix lets the C# keyword be used as a name, so the member's name is "event".
        /// </summary>
        public string @event { get; set; }
        public string appVersion { get; set; }
        public string eventTimeStamp { get; set; }
        public string featureName { get; set; }
        public string location { get; set; }
        public string moduleName { get; set; }
        public string networkType { get; set; }
        public string osType { get; set; }
        public string osVersion { get; set; }
        public string platform { get; set; }
        public string screenResolution { get; set; }
        public string sessionId { get; set; }
        public string userId { get; set; }
        public string workspaceId { get; set; }
        /// <summary>
        /// These workspace user counts are nullable, so an event can leave any of them unset.
        /// </summary>
        public int? wsUsers { get; set; }
        public int? wsUsersActivated { get; set; }
        public int? wsUsersDeactivated { get; set; }
        public int? wsUsersInvited { get; set; }
    }
}
