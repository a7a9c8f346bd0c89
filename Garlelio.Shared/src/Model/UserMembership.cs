/*
 * Lists a user's workspace details alongside their CakeOrganization entries.
 */
using System;

namespace Garlelio.Shared.Model
{

    [Serializable]
    public class UserMembership
    {
        public WorkspaceDetails[] workspaceDetails { get; set; }

        public CakeOrganization[] cakeOrganizations { get; set; }
    }

}
