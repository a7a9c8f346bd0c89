/*
 * Adds the member's user id to a membership.
 */
namespace Garlelio.Shared.Model
{
    public class MembershipExtended:Membership
    {
        public string userId { get; set; }
    }
}
