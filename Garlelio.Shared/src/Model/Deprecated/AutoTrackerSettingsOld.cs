/*
 * Serializable settings for automatic tracking: schedule times, per-day flags and display options
 * kept in private fields behind plain properties. Only StartAndStopWithGarlelio raises a change
 * event, through OnPropertyChanged from NotifyObject, and only when its value really changes.
 * Turning IsAutoStartOn off clears that flag and the schedule flag. MinSeconds is bounded only
 * when read, while Equals compares the stored fields as they are.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model.Deprecated;

[Serializable()]
public class AutoTrackerSettingsOld : NotifyObject
{
    private bool _hideAddedItems;
    private bool _isAutoStartOn;
    /// <summary>
    /// Starts true, so a new instance shows the group view until this is set false.
    /// </summary>
    private bool _isGroupViewVisible = true;
    private bool _isStarted;
    /// <summary>
    /// The default of 15 already lies inside the 10 to 9999 range, so a new instance reads 15.
    /// </summary>
    private int _minSeconds = 15;
    private bool _specificLoggingHoursAreSet;
    private bool _startAndStopWithGarlelio;
    private bool _trackUrLs = true;
    private bool _groupByAppAndDescription;

    private DateTime _startAutotrackerAt;
    private DateTime _stopAutotrackerAt;

    private bool _trackOnFriday;
    private bool _trackOnMonday;
    private bool _trackOnSaturday;
    private bool _trackOnSunday;
    private bool _trackOnThursday;
    private bool _trackOnTuesday;
    private bool _trackOnWednesday;

    public bool HideAddedItems
    {
        get => _hideAddedItems;
        set => _hideAddedItems = value;
    }

    public bool IsAutoStartOn
    {
        get => _isAutoStartOn;
        set
        {
            // The value is stored before the dependent flags are cleared. Turning it off resets
            // both the schedule and StartAndStopWithGarlelio.
            _isAutoStartOn = value;
            if (!value)
            {
                // These go through their setters, so StartAndStopWithGarlelio raises a change event
                // here if it was true.
                SpecificLoggingHoursAreSet = StartAndStopWithGarlelio = false;
            }
        }
    }

    public bool IsGroupViewVisible
    {
        get => _isGroupViewVisible;
        set => _isGroupViewVisible = value;
    }

    public bool IsStarted
    {
        get => _isStarted;
        set => _isStarted = value;
    }

    public int MinSeconds
    {
        // The bound applies on read only. A stored 5 reads as 10 and 20000 reads as 9999, while
        // the field keeps the raw value.
        get => Math.Clamp(_minSeconds, 10, 9999);
        set => _minSeconds = value;
    }

    public bool SpecificLoggingHoursAreSet
    {
        get => _specificLoggingHoursAreSet;
        set => _specificLoggingHoursAreSet = value;
    }

    public bool GroupByAppAndDescription
    {
        get => _groupByAppAndDescription;
        set => _groupByAppAndDescription = value;
    }

    public bool StartAndStopWithGarlelio
    {
        get => _startAndStopWithGarlelio;
        set
        {
            // Writing the value it already holds returns early and raises nothing. For example,
            // when IsAutoStartOn clears a flag that is already false, no event fires.
            if (value == _startAndStopWithGarlelio)
            {
                return;
            }

            _startAndStopWithGarlelio = value;
            // This is the only setter in the class that notifies, so a bound view sees changes to
            // other properties only if it reads them again.
            OnPropertyChanged(nameof(StartAndStopWithGarlelio));
        }
    }

    public DateTime StartAutotrackerAt
    {
        get => _startAutotrackerAt;
        set => _startAutotrackerAt = value;
    }

    public DateTime StopAutotrackerAt
    {
        get => _stopAutotrackerAt;
        set => _stopAutotrackerAt = value;
    }

    public bool TrackOnFriday
    {
        get => _trackOnFriday;
        set => _trackOnFriday = value;
    }

    public bool TrackOnMonday
    {
        get => _trackOnMonday;
        set => _trackOnMonday = value;
    }

    public bool TrackOnSaturday
    {
        get => _trackOnSaturday;
        set => _trackOnSaturday = value;
    }

    public bool TrackOnSunday
    {
        get => _trackOnSunday;
        set => _trackOnSunday = value;
    }

    public bool TrackOnThursday
    {
        get => _trackOnThursday;
        set => _trackOnThursday = value;
    }

    public bool TrackOnTuesday
    {
        get => _trackOnTuesday;
        set => _trackOnTuesday = value;
    }

    public bool TrackOnWednesday
    {
        get => _trackOnWednesday;
        set => _trackOnWednesday = value;
    }

    public bool TrackUrLs
    {
        get => _trackUrLs;
        set => _trackUrLs = value;
    }

    public string UserId { get; set; }

    /// <summary>
    /// Returns false for null or for any other type, since the pattern match fails in both cases.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is not AutoTrackerSettingsOld c)
        {
            return false;
        }

        // The raw _minSeconds is compared, not the clamped value. Stored values 5 and 8 both read
        // as 10 but still make two objects unequal. UserId uses string value equality, so two null
        // ids count as equal.
        return _isGroupViewVisible == c._isGroupViewVisible
               && _isStarted == c._isStarted
               && _minSeconds == c._minSeconds
               && _trackUrLs == c._trackUrLs
               && _isAutoStartOn == c._isAutoStartOn
               && _startAndStopWithGarlelio == c._startAndStopWithGarlelio
               && _specificLoggingHoursAreSet == c._specificLoggingHoursAreSet
               && _groupByAppAndDescription == c._groupByAppAndDescription
               && _trackOnMonday == c._trackOnMonday
               && _trackOnTuesday == c._trackOnTuesday
               && _trackOnWednesday == c._trackOnWednesday
               && _trackOnThursday == c._trackOnThursday
               && _trackOnFriday == c._trackOnFriday
               && _trackOnSaturday == c._trackOnSaturday
               && _trackOnSunday == c._trackOnSunday
               && _startAutotrackerAt == c._startAutotrackerAt
               && _stopAutotrackerAt == c._stopAutotrackerAt
               && UserId == c.UserId
               && _hideAddedItems == c._hideAddedItems;
    }
}
