using System.ComponentModel;
using Garlelio.Shared.Model.Base;

// ReSharper disable once CheckNamespace

namespace Garlelio.Shared.Model.Setting;

/// <summary>
/// Automatic tracking settings for one user. Only StartAndStopWithGarlelio raises PropertyChanged;
/// changes to every other property are silent to bound listeners.
/// </summary>
public class AutoTrackerSettings : BaseModel, INotifyPropertyChanged
{
    private bool _isAutoStartOn;
    private bool _startAndStopWithGarlelio;
    private int _minSeconds;

    public string UserId { get; set; }
    public bool HideAddedItems { get; set; }

    public double AutoTrackerWidth { get; set; }
    public double AutoTrackerHeight { get; set; }

    public bool IsAutoStartOn
    {
        get => _isAutoStartOn;
        set
        {
            // The flag is stored first. Turning auto start off also clears the schedule and
            // StartAndStopWithGarlelio, so none of them stays on without it.
            _isAutoStartOn = value;
            if (!value)
            {
                SpecificLoggingHoursAreSet = StartAndStopWithGarlelio = false;
            }
        }
    }

    public bool IsGroupViewVisible { get; set; } = true;
    public bool IsStarted { get; set; }

    public int MinSeconds
    {
        // Reads are clamped, so a stored 0 comes back as 10 and 20000 comes back as 9999. The raw
        // value is still kept as written.
        get => Math.Clamp(_minSeconds, 10, 9999);
        set => _minSeconds = value;
    }

    public bool SpecificLoggingHoursAreSet { get; set; }
    public bool GroupByAppAndDescription { get; set; }

    public bool StartAndStopWithGarlelio
    {
        get => _startAndStopWithGarlelio;
        set
        {
            // Assigning the same value returns early, so no change event fires.
            if (value == _startAndStopWithGarlelio)
            {
                return;
            }

            _startAndStopWithGarlelio = value;
            OnPropertyChanged(nameof(StartAndStopWithGarlelio));
        }
    }

    public DateTime StartAutotrackerAt { get; set; }
    public DateTime StopAutotrackerAt { get; set; }

    public bool TrackOnFriday { get; set; }
    public bool TrackOnMonday { get; set; }
    public bool TrackOnSaturday { get; set; }
    public bool TrackOnSunday { get; set; }
    public bool TrackOnThursday { get; set; }
    public bool TrackOnTuesday { get; set; }

    public bool TrackOnWednesday { get; set; }
    public bool TrackUrLs { get; set; }

    /// <summary>
    /// The event is kept out of serialized settings, so subscribers are never stored with them.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
