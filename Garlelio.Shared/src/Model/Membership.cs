/*
 * Holds the status string of one membership.
 */
namespace Garlelio.Shared.Model
{
    public class Membership
    {
        public string membershipStatus { get; set; }
    }
}
