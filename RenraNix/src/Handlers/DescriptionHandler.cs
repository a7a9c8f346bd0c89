/*
 * Holds one cached description for break mode and one shared by every other mode, so each mode
 * gets back its own text after a switch.
 */
using Garlelio.Shared.Enums;
using RenraNix.Handlers.Interfaces;
using RenraNix.Localization;

namespace RenraNix.Handlers;

public class DescriptionHandler : IDescriptionHandler
{
    private string _cachedBreakDescription;
    private string _cachedTimerManualDescription;

    /// <summary>
    /// Any mode other than BREAK writes the shared slot.
    /// </summary>
    public void CacheDescription(string description, TimeTrackingMode timeTrackingMode)
    {
        if (timeTrackingMode == TimeTrackingMode.BREAK)
        {
            _cachedBreakDescription = description;
        }
        else
        {
            _cachedTimerManualDescription = description;
        }
    }

    public string GetCachedDescription(TimeTrackingMode timeTrackingMode)
    {
        return timeTrackingMode == TimeTrackingMode.BREAK ? _cachedBreakDescription : _cachedTimerManualDescription;
    }

    /// <summary>
    /// Until this runs, both slots are null; afterwards, breaks get the localized break text and
    /// other modes an empty string.
    /// </summary>
    public void ResetCachedDescriptions()
    {
        _cachedBreakDescription       = LocalizationStrings.Break;
        _cachedTimerManualDescription = string.Empty;
    }
}
