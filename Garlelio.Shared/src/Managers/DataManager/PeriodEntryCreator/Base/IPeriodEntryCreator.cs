/*
 * Contract that builds one PeriodEntry from a period and the time entries that fall in it.
 */
using System.Collections.Generic;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Managers.DataManager.PeriodEntryCreator.Base;

public interface IPeriodEntryCreator
{
    #region Methods

    PeriodEntry CreatePeriodEntry(Period period, List<TimeEntry> timeEntries);

    #endregion
}
