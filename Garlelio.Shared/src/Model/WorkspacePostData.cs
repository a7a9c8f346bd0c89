/*
 * Carries a workspace name and the id of its organization.
 */
using Garlelio.Shared.Enums;

namespace Garlelio.Shared.Model
{
    public class WorkspacePostData
    {
        public string name { get; set; }

        public string organizationId { get; set; }
    }
}
