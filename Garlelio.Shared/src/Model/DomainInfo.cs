/*
 * Holds a subdomain name, its base URL and the active workspace id.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class DomainInfo : BaseModel
    {
        public string SubdomainName { get; set; }

        public string BaseUrl { get; set; }

        public string ActiveWorkspaceId { get; set; }
    }
}
