/*
 * Exposes a nullable selected date, so null means no date is selected.
 */
using System;

namespace RenraNix.ViewModels.Interfaces
{
    public interface IDateAware
    {
        DateTime? SelectedDate { get; set; }
    }
}
