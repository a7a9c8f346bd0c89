/*
 * Approval period lengths: weekly, semi-monthly or monthly, with WEEKLY as 0, the default.
 */
namespace Garlelio.Shared.Enums;

public enum ApprovalPeriod
{
    WEEKLY,
    SEMI_MONTHLY,
    MONTHLY
}
