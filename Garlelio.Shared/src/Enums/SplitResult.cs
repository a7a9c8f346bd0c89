/*
 * Split outcome; SUCCESS is 0, so an unassigned result reads as success.
 */
namespace Garlelio.Shared.Enums;

public enum SplitResult
{
    SUCCESS,
    MISSING_RF,
    LOCKED_ENTRY,
    EXCEPTION
}
