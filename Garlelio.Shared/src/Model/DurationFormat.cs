/*
 * Duration display styles. Each trimmed variant is its base value plus three: FULL 0→3, COMPACT
 * 1→4, DECIMAL 2→5.
 */
namespace Garlelio.Shared.Model;

public enum DurationFormat
{
    FULL = 0,
    COMPACT = 1,
    DECIMAL = 2,
    FULL_TRIMMED = 3,
    COMPACT_TRIMMED = 4,
    DECIMAL_TRIMMED = 5
}
