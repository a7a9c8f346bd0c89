/*
 * Holds the id of one entity that a role applies to.
 */
namespace Garlelio.Shared.Model
{
    public class RoleEntities
    {
        public string id { get; set; }
    }
}
