/*
 * Entity status: allowed, archived or permission denied; ALLOWED is 0 and the default.
 */
namespace Garlelio.Shared.Enums
{
    public enum EntityStatus
    {
        ALLOWED,
        ARCHIVED,
        PERMISSION_DENIED
    }
}
