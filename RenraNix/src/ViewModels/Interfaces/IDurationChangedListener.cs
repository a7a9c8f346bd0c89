/*
 * Callback through which duration controls report a changed entry duration.
 */
using System;

namespace RenraNix.ViewModels.Interfaces
{
    public interface IDurationChangedListener
    {
        #region Methods
        void OnDurationChanged(TimeSpan newDuration);
        #endregion
    }
}
