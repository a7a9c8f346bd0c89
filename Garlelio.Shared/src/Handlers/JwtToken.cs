/*
 * Carries a single numeric Exp value as a settable long property.
 */
namespace Garlelio.Shared.Handlers
{
    public class JwtToken
    {
        public long Exp { get; set; }
    }
}
