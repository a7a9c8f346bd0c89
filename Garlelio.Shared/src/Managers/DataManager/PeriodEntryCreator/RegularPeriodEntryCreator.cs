/*
 * Creates period entries for regular approval periods using every step of PeriodEntryCreatorBase
 * unchanged. It overrides nothing and only forwards its constructor arguments to the base.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Managers.DataManager.PeriodEntryCreator.Base;
using Garlelio.Shared.Model;
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Managers.DataManager.PeriodEntryCreator
{
    public class RegularPeriodEntryCreator : PeriodEntryCreatorBase
    {
        public RegularPeriodEntryCreator(WorkspaceSettings workspaceSettings, TimeEntriesBulk data, bool groupSimilarEntriesDisabled, DateTime nowDate, Dictionary<PeriodTitle, string> titleTranslations)
            : base(workspaceSettings, data, groupSimilarEntriesDisabled, nowDate, titleTranslations)
        {
        }
    }
}
