/*
 * Period labels from today to last month, plus NOT_SYNC; TODAY is 0.
 */
namespace Garlelio.Shared.Enums;

public enum PeriodTitle
{
    TODAY,
    YESTERDAY,
    THIS_WEEK,
    LAST_WEEK,
    THIS_MONTH,
    LAST_MONTH,
    NOT_SYNC
}
