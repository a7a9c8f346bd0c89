/*
 * Specializes the grid timeline renderer for tracking items. Tooltips show the item name followed
 * by its formatted total time, and hour labels are a bare hour number with an h suffix.
 */
using System.Collections.Generic;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Controls.Timeline.Renderer.Base;
using RenraNix.Localization;
using RenraNix.ViewModels.Base;
using System.Windows.Controls;

namespace RenraNix.Controls.Timeline.Renderer
{
    public class ATTimelineRenderer : GridBasedTimelineRendererBase<TrackingItem>
    {
        public ATTimelineRenderer(Grid mainGrid, Grid timesGrid, IList<string> colorsList)
            : base(mainGrid, timesGrid, colorsList)
        {
        }

        protected override string GetItemToolTip(TrackingItem item)
        {
            return item.Name + " "
                + DateTimeUtil.FormatTimeSpan(item.TotalTime, ViewModelBase.DurationFormat.ConvertToTrimmedFormat(),
                    ViewModelBase.NumberFormat, " ", "h", LocalizationStrings.Minute, LocalizationStrings.Second, false);
        }

        /// <summary>
        /// Replaces the base's zero-padded clock label, so hour 8 shows as 8h instead of 08:00.
        /// </summary>
        internal override string GetHourStepDisplay(int step)
        {
            return step + "h";
        }
    }
}
