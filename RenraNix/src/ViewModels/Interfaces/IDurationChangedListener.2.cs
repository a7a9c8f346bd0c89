/*
 * Lets a component receive a new duration as a TimeSpan.
 */
using System;

namespace RenraNix.ViewModels.Interfaces
{
    public interface IDurationChangedListener
    {
        void OnDurationChanged(TimeSpan newDuration);
    }
}
