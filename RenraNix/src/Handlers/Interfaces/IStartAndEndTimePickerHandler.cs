/*
 * Extends the duration picker contract with start and end time setters, an initial setup call and
 * a refresh.
 */
using System;

namespace RenraNix.Handlers.Interfaces
{
    public interface IStartAndEndTimePickerHandler : IDurationTimePickerHandler
    {
        void InitialSetup ();
        void SetEndTime (DateTime newDateUtc);
        void SetStartTime (DateTime newDateUtc);
        void Refresh ();
    }
}
