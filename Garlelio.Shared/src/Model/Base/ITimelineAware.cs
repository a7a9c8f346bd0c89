/*
 * Timeline contract. Start and End are nullable, while total time and color key are read-only
 * values.
 */
using System;

namespace Garlelio.Shared.Model.Base;

public interface ITimelineAware
{
    #region Fields

    DateTime? Start { get; set; }
    DateTime? End { get; set; }
    TimeSpan TotalTime { get; }
    string TimelineColorKey { get; }

    #endregion
}
