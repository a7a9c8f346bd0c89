/*
 * Wake-up cause: power resume or session unlock; PowerResume is 0.
 */
namespace Garlelio.Shared.Enums;

public enum WakeUpTriggerSource
{
    PowerResume,
    SessionUnlock
}
