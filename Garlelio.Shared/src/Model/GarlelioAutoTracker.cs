/*
 * Serializable auto-tracker settings. Group view and URL tracking default to on, the minimum is 15
 * seconds, and tracking starts stopped.
 */
namespace Garlelio.Shared.Model;

[Serializable]
public class GarlelioAutoTracker
{
    private bool _isGroupViewVisible = true;
    private int _minSeconds = 15;
    private bool _trackUrLs = true;
    private bool _isStarted;

    public bool HideAddedItems { get; set; }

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
        get => _minSeconds;
        set => _minSeconds = value;
    }

    public bool TrackUrLs
    {
        get => _trackUrLs;
        set => _trackUrLs = value;
    }
}
