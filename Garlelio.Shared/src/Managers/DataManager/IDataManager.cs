/*
 * Contract for turning a bulk time-entry payload into period entries. It takes workspace settings,
 * a grouping switch and a time zone, and exposes a translation map of period titles.
 */
using Garlelio.Shared.Enums;
using System.Collections.Generic;
using Garlelio.Shared.Model;
using System;

namespace Garlelio.Shared.Managers.DataManager;

public interface IDataManager
{
    #region Fields

    Dictionary<PeriodTitle, string> PeriodTitleTranslations { get; set; }

    #endregion

    #region Methods

    List<PeriodEntry> GetPeriodEntries(
        TimeEntriesBulk data,
        WorkspaceSettings wsSettings,
        bool groupSimilarEntriesDisabled,
        TimeZoneInfo applicationTimeZone,
        DateTime? nowDate = null);

    #endregion
}
