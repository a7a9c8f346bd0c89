/*
 * Stores a Role as its role string plus an array of entity ids, and rebuilds RoleEntities objects
 * that carry only those ids.
 */
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using System.Linq;

namespace Garlelio.Infrastructure.Models
{
    public class RoleDb : BaseModel
    {
        public string ContainerId { get; set; }
        public string Role { get; set; }
        public string[] RoleEntitieIds { get; set; }

        public RoleDb()
        {

        }

        public RoleDb(Role domainModel)
        {
            // This runs before the null check, so it applies even when domainModel is null.
            this.AssignIdIfEmpty();

            if (domainModel == null)
            {
                return;
            }

            Role = domainModel.role;
            // Null or empty entities become an empty array; entities with ids "a" and "b" become
            // ["a", "b"], and every other entity member is dropped.
            RoleEntitieIds = domainModel.entities != null && domainModel.entities.Count > 0 ? domainModel.entities.Select(x => x.id).ToArray() : [];
        }

        public Role ToDomainModel()
        {
            Role result = new()
            {
                role = Role
            };

            // A null array, as left by the default constructor, gives an empty list, so entities
            // is never null in the result.
            result.entities = RoleEntitieIds is not null && RoleEntitieIds.Length > 0 ? RoleEntitieIds.Select(x => new RoleEntities() { id = x }).ToList() : new();

            return result;
        }
    }
}
