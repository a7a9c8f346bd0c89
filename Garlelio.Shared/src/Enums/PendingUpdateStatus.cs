/*
 * Update states from none through downloading to regular, warning and critical; NO_UPDATES is 0.
 */
namespace Garlelio.Shared.Enums;

public enum PendingUpdateStatus
{
    NO_UPDATES,
    DOWNLOADING_IN_PROGRESS,
    REGULAR,
    WARNING,
    CRITICAL
    
}
