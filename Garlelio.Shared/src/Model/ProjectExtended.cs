/*
 * Adds the extended memberships, each with a user id, to a project.
 */
namespace Garlelio.Shared.Model
{
    public class ProjectExtended:Project
    {
        public MembershipExtended[] memberships { get; set; }
    }
}
