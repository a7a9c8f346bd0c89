/*
 * Holds per-user application preferences as plain data: window position and size, shortcut strings
 * with their enable flags, theme, language, and startup or offline switches. AppLocationX,
 * AppLocationY and Language are nullable, so an unset value stays distinct from zero or any enum
 * value.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model.Base;

// ReSharper disable once CheckNamespace

namespace Garlelio.Shared.Model.Setting;

public class GeneralSettings : BaseModel
{
    public string UserId { get; set; }

    public List<string> DiscardedScreenshotBanner { get; set; }

    /// <summary>
    /// new() gives DateTime's default, DateTime.MinValue, which is the same value an uninitialised
    /// property would hold.
    /// </summary>
    public DateTime AppBlockingDueTime { get; set; } = new();

    public int? AppLocationX { get; set; }

    public int? AppLocationY { get; set; }

    public double AppHeight { get; set; }

    public double AppWidth { get; set; }

    public bool IsHideShowShortcutChecked { get; set; }

    public bool IsStartStopGarlelioShortcutChecked { get; set; }

    public string ShowHideAppShortcut { get; set; }

    public string StartStopTimerShortcut { get; set; }

    public bool AlwaysOnTop { get; set; }

    public bool StartGarlelioWhenPCStarts { get; set; }

    public bool ForceOffline { get; set; }

    public string ChosenTheme { get; set; }

    public Language? Language { get; set; }
}
