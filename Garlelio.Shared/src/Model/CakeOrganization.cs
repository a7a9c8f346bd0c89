/*
 * Identifier and display name of an organization.
 */
namespace Garlelio.Shared.Model
{
    public class CakeOrganization
    {
        public string cakeOrganizationId { get; set; }
        public string cakeOrganizationName { get; set; }
    }
}
