using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using System.Linq;

namespace Garlelio.Infrastructure.Models
{
    public class WorkspaceDb : BaseModel
    {
        public string ContainerId { get; set; }
        public string WorkspaceSettingsId { get; set; }
        public bool AccessEnabled { get; set; }
        public string FeatureSubscriptionType { get; set; }
        public string CakeOrganizationId { get; set; }
        public string Name { get; set; }
        public string Reason { get; set; }
        public bool OnSubdomain { get; set; }
        public bool SubdomainEnabled { get; set; }
        public string SubdomainName { get; set; }
        public string[] Memberships { get; set; }

        public WorkspaceDb()
        {
        }

        public WorkspaceDb(Workspace domainModel)
        {
            if (domainModel == null)
            {
                return;
            }

            id = domainModel.id;
            CakeOrganizationId = domainModel.cakeOrganizationId;
            AccessEnabled = domainModel.accessEnabled;
            FeatureSubscriptionType = domainModel.featureSubscriptionType;
            Name = domainModel.name;
            OnSubdomain = domainModel.onSubdomain;
            Reason = domainModel.reason;
            // Only each membership's status is kept: memberships with statuses "s1" and "s2"
            // become ["s1", "s2"], and null memberships become an empty array.
            Memberships = domainModel.memberships != null ? domainModel.memberships?.Select(x => x.membershipStatus)?.ToArray() : [];
            // A null subdomain stores enabled as false and a null name.
            SubdomainEnabled = domainModel.subdomain != null && domainModel.subdomain.enabled;
            SubdomainName = domainModel.subdomain?.name;
        }

        public Workspace ToDomainModel()
        {
            Workspace result = new()
            {
                id = id,
                accessEnabled = AccessEnabled,
                featureSubscriptionType = FeatureSubscriptionType,
                name = Name,
                onSubdomain = OnSubdomain,
                reason = Reason,
                cakeOrganizationId = CakeOrganizationId
            };

            // subdomain is always a new non-null object, so a workspace saved without one reads
            // back as disabled with a null name.
            result.subdomain = new()
            {
                name = SubdomainName,
                enabled = SubdomainEnabled
            };

            // Unlike RoleDb, a null Memberships array, as left by the default constructor, yields
            // null memberships rather than an empty list.
            result.memberships = Memberships?.Select(x => new Membership() { membershipStatus = x })?.ToList();

            return result;
        }
    }
}
