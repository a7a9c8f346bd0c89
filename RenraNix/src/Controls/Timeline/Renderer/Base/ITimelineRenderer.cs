using System;
using System.Collections.Generic;

namespace RenraNix.Controls.Timeline.Renderer.Base
{
    /// <summary>
    /// Draws items on a timeline of hours.
    /// </summary>
    public interface ITimelineRenderer<TItem>
    {
        event Action<TItem> OnItemClicked;

        void RenderTimelineItems(IList<TItem> items, bool forceColorsChange = false);
        void RenderAll(IList<TItem> items, int startHour, int endHour, int step, bool forceColorsChange = false);
    }
}
