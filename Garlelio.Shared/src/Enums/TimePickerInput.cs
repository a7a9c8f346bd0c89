/*
 * Time picker field being edited: start time, end time or duration.
 */
namespace Garlelio.Shared.Enums;

public enum TimePickerInput
{
    START_TIME,
    END_TIME,
    DURATION
}
