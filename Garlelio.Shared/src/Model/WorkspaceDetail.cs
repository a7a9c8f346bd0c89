/*
 * Holds one workspace's summary as found in membership data: id, name, region, image, url, status,
 * and the subdomain and SSO flags.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class WorkspaceDetail
    {
        public bool isOnSubdomain { get; set; }

        public bool requireSSO { get; set; }

        public string region { get; set; }

        public string workspaceId { get; set; }

        public string workspaceName { get; set; }

        public string workspaceImageUrl { get; set; }

        public string workspaceUrl { get; set; }

        public string workspaceStatus { get; set; }
    }
}
