/*
 * Declares reading, setting and clearing a picker's duration, and checking a TimePickerInput as a
 * valid date-time.
 */
using System;
using Garlelio.Shared.Enums;

namespace RenraNix.Handlers.Interfaces
{
    public interface IDurationTimePickerHandler
    {
        /// <summary>
        /// Returns a nullable DateTime, so callers must handle the case where no duration is set.
        /// </summary>
        DateTime? GetDurationTime ();
        void ResetDurationTime ();
        void SetDurationTime (TimeSpan timeSpan);
        bool ValidateInputAsValidDateTime (TimePickerInput timePickerInput);

    }
}
