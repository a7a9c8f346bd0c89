using System.Globalization;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Model;

namespace Garlelio.Tests;

/// <summary>
/// The Garlelio.Shared rules behind the enum members the desktop app now uses.
/// </summary>
public class EnumRulesTests
{
    /// <summary>
    /// The update banner shows only for REGULAR, WARNING and CRITICAL. It stays hidden when there
    /// are no updates and while a download is in progress.
    /// </summary>
    [Theory]
    [InlineData(PendingUpdateStatus.NO_UPDATES, false)]
    [InlineData(PendingUpdateStatus.DOWNLOADING_IN_PROGRESS, false)]
    [InlineData(PendingUpdateStatus.REGULAR, true)]
    [InlineData(PendingUpdateStatus.WARNING, true)]
    [InlineData(PendingUpdateStatus.CRITICAL, true)]
    public void UpdateBanner_ShowsForPendingUpdatesOnly(PendingUpdateStatus status, bool shown) =>
        Assert.Equal(shown, status.ShouldShowNewVersionAvailableBanner());

    [Theory]
    [InlineData(Shortcuts.SHOW_HIDE_APP, true)]
    [InlineData(Shortcuts.START_STOP_TIMER, true)]
    [InlineData(Shortcuts.SYNC, false)]
    public void OnlyShowHideAndStartStopShortcuts_AreGlobal(Shortcuts shortcut, bool global) =>
        Assert.Equal(global, new ShortcutModel(shortcut, "Ctrl+Alt+S").IsGlobal);

    [Fact]
    public void AutomaticLanguage_FollowsASupportedUiCulture_ElseEnglish()
    {
        // CurrentUICulture is kept here and restored in the finally block, so later tests on this
        // thread do not run under fr-FR or ja-JP.
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Assert.Equal("fr", Language.AUTO.GetLanguageCode());
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            // ja-JP is a culture AUTO does not support, so it falls back to "en".
            Assert.Equal("en", Language.AUTO.GetLanguageCode());
            // An explicit language gives its own code whatever the UI culture is, checked here
            // while ja-JP is still set.
            Assert.Equal("de", Language.GER.GetLanguageCode());
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }

    /// <summary>
    /// Only BREAK maps to the BREAK timer. MANUAL and TIMER both use the REGULAR timer.
    /// </summary>
    [Theory]
    [InlineData(TimeTrackingMode.BREAK, TimerType.BREAK)]
    [InlineData(TimeTrackingMode.MANUAL, TimerType.REGULAR)]
    [InlineData(TimeTrackingMode.TIMER, TimerType.REGULAR)]
    public void TrackingMode_ChoosesTheTimerType(TimeTrackingMode mode, TimerType timerType) =>
        Assert.Equal(timerType, mode.GetTimerType());
}
