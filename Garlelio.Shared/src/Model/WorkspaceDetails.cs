/*
 * Pairs a WorkspaceDetail with its CakeOrganization id and name and the user's status there.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class WorkspaceDetails
    {
        public string cakeOrganizationId { get; set; }

        public string cakeOrganizationName { get; set; }

        public string userStatus { get; set; }

        public WorkspaceDetail workspaceDetail { get; set; }
    }
}
