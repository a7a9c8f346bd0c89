/*
 * Tracking mode: timer, manual or break; TIMER is 0 and the default.
 */
namespace Garlelio.Shared.Enums;

public enum TimeTrackingMode
{
    TIMER,
    MANUAL,
    BREAK
}
