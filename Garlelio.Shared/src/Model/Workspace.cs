/*
 * Describes a workspace with its access state, settings, subdomain and memberships. A non-empty
 * reason both disables the workspace and makes its tooltip visible, and ToString returns the name.
 */
using System;
using System.Collections.Generic;

using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Workspace : BaseModel
    {
        public bool accessEnabled { get; set; }
        public string featureSubscriptionType { get; set; }
        public string name { get; set; }
        public string reason { get; set; }
        public string cakeOrganizationId { get; set; }

        /// <summary>
        /// Enabled only when accessEnabled is true and no reason is given; accessEnabled set to
        /// true with a reason present still gives false.
        /// </summary>
        public bool IsEnabled => string.IsNullOrEmpty(reason) && accessEnabled;

        public bool IsToolTipVisible => !string.IsNullOrEmpty(reason);
        public WorkspaceSettings workspaceSettings { get; set; }
        public bool onSubdomain { get; set; }

        public Subdomain subdomain { get; set; }

        public List<Membership> memberships { get; set; }

        public override string ToString()
        {
            return name;
        }
    }
}
