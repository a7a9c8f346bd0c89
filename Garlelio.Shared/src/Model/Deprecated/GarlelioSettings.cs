/*
 * Holds a flat set of user preferences as private fields behind get/set properties, marked
 * serializable so the whole object can be stored and read back as one unit. Most properties just
 * store the value. The four interval getters clamp into 1..9999 on read, and the default-project
 * switch clears the default project when it is turned off. Clone builds a new instance by writing
 * backing fields directly in an object initializer. DisableAllSettings switches the boolean
 * features off through the property setters, so the default-project rule also runs there.
 */
using System.Drawing;
using Garlelio.Shared.Enums;

namespace Garlelio.Shared.Model.Deprecated;

using System;

/// <summary>
/// Deprecated combined settings type, read only to migrate older saves into the split settings
/// classes.
/// </summary>
[Serializable()]
public class GarlelioSettings : ICloneable
{
    /// <summary>
    /// Boolean switches default to false. DisableAllSettings resets thirteen of them and leaves the
    /// seven weekday flags and ShutDownReminderServiceForUpdate as they are.
    /// </summary>
    private bool _alwaysOnTop;
    /// <summary>
    /// new() is DateTime.MinValue, the same as the default value.
    /// </summary>
    private DateTime _appBlockingDueTime = new();
    /// <summary>
    /// Null means no saved window position.
    /// </summary>
    private Point? _appLocation;
    /// <summary>
    /// Size is a struct, so an unset size is 0 by 0 rather than null, unlike AppLocation.
    /// </summary>
    private Size _appSize;
    private bool _autoStartTimer;
    private bool _autoStopTimerLock;
    private bool _autoStopTimerShutdown;
    private bool _autoStopTimerSleep;
    /// <summary>
    /// The window dimensions are doubles with no bounds, and each reads 0 until it is set.
    /// </summary>
    private double _autotrackerWindowHeight;

    private double _autotrackerWindowWidth;

    /// <summary>
    /// The theme, project names, entry name and shortcuts have no initializers, so each keeps its
    /// default until it is assigned.
    /// </summary>
    private string _chosenTheme;
    private ShortcutModel _startStopTimerShortcut;
    private double _dashboardWindowHeight;

    private double _dashboardWindowWidth;
    private string _defaultProject;

    /// <summary>
    /// No list is created here, so this is null until a caller assigns one. The getter returns that
    /// same list, so adding to it changes this object directly.
    /// </summary>
    private List<string> _discardedScreenshotBanner;

    private bool _forceOffline;
    private bool _idleDetectionEnabled;
    /// <summary>
    /// Idle minimum defaults to 10. Reads are clamped to 1..9999.
    /// </summary>
    private int _idleDetectionMinimum = 10;
    private bool _isApplicationAutoStartOn;
    private bool _isDefaultProjectEnabled;
    private bool _isHideShowShortcutChecked;
    private bool _isReminderOn;
    private bool _isStartStopGarlelioShortcutChecked;
    /// <summary>
    /// Nullable, so an unset language is null rather than a default enum value.
    /// </summary>
    private Language? _language;

    private string _lastUsedEntry;
    private string _lastUsedProject;

    /// <summary>
    /// The pomodoro values have no initializer and start at 0. They are kept raw, and the
    /// properties lift 0 to 1 only when read.
    /// </summary>
    private int _pomodoroBreakTime;
    private bool _pomodoroTimerEnabled;
    private int _pomodoroTimerTime;

    /// <summary>
    /// Defaults to 0, which RemindMeEveryXMinutes reads back as 1.
    /// </summary>
    private int _remindMeEveryXMinutes;
    private bool _remindMeOnFriday;
    private bool _remindMeOnMonday;
    private bool _remindMeOnSaturday;
    private bool _remindMeOnSunday;
    private bool _remindMeOnThursday;
    private bool _remindMeOnTuesday;
    private bool _remindMeOnWednesday;
    private ShortcutModel _showHideAppShortcut;

    private bool _shutDownReminderServiceForUpdate;

    /// <summary>
    /// The two reminder bounds are stored independently, and both default to DateTime.MinValue.
    /// </summary>
    private DateTime _startRemindingMeAt;
    private DateTime _stopRemindingMeAt;

    public bool AlwaysOnTop
    {
        get => _alwaysOnTop;
        set => _alwaysOnTop = value;
    }

    public DateTime AppBlockingDueTime
    {
        get => _appBlockingDueTime;
        set => _appBlockingDueTime = value;
    }

    public Point? AppLocation
    {
        get => _appLocation;
        set => _appLocation = value;
    }

    public Size AppSize
    {
        get => _appSize;
        set => _appSize = value;
    }

    public bool AutoStartTimer
    {
        get => _autoStartTimer;
        set => _autoStartTimer = value;
    }

    public bool AutoStopTimerLock
    {
        get => _autoStopTimerLock;
        set => _autoStopTimerLock = value;
    }

    public bool AutoStopTimerShutdown
    {
        get => _autoStopTimerShutdown;
        set => _autoStopTimerShutdown = value;
    }

    public bool AutoStopTimerSleep
    {
        get => _autoStopTimerSleep;
        set => _autoStopTimerSleep = value;
    }

    public double AutotrackerWindowHeight
    {
        get => _autotrackerWindowHeight;
        set => _autotrackerWindowHeight = value;
    }

    public double AutotrackerWindowWidth
    {
        get => _autotrackerWindowWidth;
        set => _autotrackerWindowWidth = value;
    }

    public string ChosenTheme
    {
        get => _chosenTheme;
        set => _chosenTheme = value;
    }

    public ShortcutModel StartStopTimerShortcut
    {
        get => _startStopTimerShortcut;
        set => _startStopTimerShortcut = value;
    }

    public double DashboardWindowHeight
    {
        get => _dashboardWindowHeight;
        set => _dashboardWindowHeight = value;
    }

    public double DashboardWindowWidth
    {
        get => _dashboardWindowWidth;
        set => _dashboardWindowWidth = value;
    }

    public string DefaultProject
    {
        get => _defaultProject;
        set => _defaultProject = value;
    }

    public List<string> DiscardedScreenshotBanner
    {
        get => _discardedScreenshotBanner;
        set => _discardedScreenshotBanner = value;
    }

    public bool ForceOffline
    {
        get => _forceOffline;
        set => _forceOffline = value;
    }

    public bool IdleDetectionEnabled
    {
        get => _idleDetectionEnabled;
        set => _idleDetectionEnabled = value;
    }

    /// <summary>
    /// The getter clamps and the setter does not, so writing 0 reads back 1, writing 20000 reads
    /// back 9999, and the field keeps what was written.
    /// </summary>
    public int IdleDetectionMinimum
    {
        get => Math.Clamp(_idleDetectionMinimum, 1, 9999);
        set => _idleDetectionMinimum = value;
    }

    public bool IsApplicationAutoStartOn
    {
        get => _isApplicationAutoStartOn;
        set => _isApplicationAutoStartOn = value;
    }

    /// <summary>
    /// Setting true leaves DefaultProject as it was. Only a false value touches it, so switching
    /// off and on again leaves the project null until one is chosen.
    /// </summary>
    public bool IsDefaultProjectEnabled
    {
        get => _isDefaultProjectEnabled;
        // The value is stored first. Turning it off also clears DefaultProject, so no stale
        // default project remains.
        set
        {
            _isDefaultProjectEnabled = value;
            if (!value)
            {
                DefaultProject = null;
            }
        }
    }

    public bool IsHideShowShortcutChecked
    {
        get => _isHideShowShortcutChecked;
        set => _isHideShowShortcutChecked = value;
    }

    public bool IsReminderOn
    {
        get => _isReminderOn;
        set => _isReminderOn = value;
    }

    public bool IsStartStopGarlelioShortcutChecked
    {
        get => _isStartStopGarlelioShortcutChecked;
        set => _isStartStopGarlelioShortcutChecked = value;
    }

    public Language? Language
    {
        get => _language;
        set => _language = value;
    }

    public string LastUsedEntry
    {
        get => _lastUsedEntry;
        set => _lastUsedEntry = value;
    }

    public string LastUsedProject
    {
        get => _lastUsedProject;
        set => _lastUsedProject = value;
    }

    public int PomodoroBreakTime
    {
        // This and the other timer values clamp only on read. The raw values are what Clone
        // copies.
        get => Math.Clamp(_pomodoroBreakTime, 1, 9999);
        set => _pomodoroBreakTime = value;
    }

    public bool PomodoroTimerEnabled
    {
        get => _pomodoroTimerEnabled;
        set => _pomodoroTimerEnabled = value;
    }

    /// <summary>
    /// Same clamp as the break time: an unset field holds 0 and reads as 1.
    /// </summary>
    public int PomodoroTimerTime
    {
        get => Math.Clamp(_pomodoroTimerTime, 1, 9999);
        set => _pomodoroTimerTime = value;
    }

    /// <summary>
    /// Clamped like the other intervals, so -5 written by a caller reads back as 1 while 0 stays
    /// the raw default.
    /// </summary>
    public int RemindMeEveryXMinutes
    {
        get => Math.Clamp(_remindMeEveryXMinutes, 1, 9999);
        set => _remindMeEveryXMinutes = value;
    }

    public bool RemindMeOnFriday
    {
        get => _remindMeOnFriday;
        set => _remindMeOnFriday = value;
    }

    public bool RemindMeOnMonday
    {
        get => _remindMeOnMonday;
        set => _remindMeOnMonday = value;
    }

    public bool RemindMeOnSaturday
    {
        get => _remindMeOnSaturday;
        set => _remindMeOnSaturday = value;
    }

    public bool RemindMeOnSunday
    {
        get => _remindMeOnSunday;
        set => _remindMeOnSunday = value;
    }

    public bool RemindMeOnThursday
    {
        get => _remindMeOnThursday;
        set => _remindMeOnThursday = value;
    }

    public bool RemindMeOnTuesday
    {
        get => _remindMeOnTuesday;
        set => _remindMeOnTuesday = value;
    }

    public bool RemindMeOnWednesday
    {
        get => _remindMeOnWednesday;
        set => _remindMeOnWednesday = value;
    }

    public ShortcutModel ShowHideAppShortcut
    {
        get => _showHideAppShortcut;
        set => _showHideAppShortcut = value;
    }

    public bool ShutDownReminderServiceForUpdate
    {
        get => _shutDownReminderServiceForUpdate;
        set => _shutDownReminderServiceForUpdate = value;
    }

    public DateTime StartRemindingMeAt
    {
        get => _startRemindingMeAt;
        set => _startRemindingMeAt = value;
    }

    public DateTime StopRemindingMeAt
    {
        get => _stopRemindingMeAt;
        set => _stopRemindingMeAt = value;
    }

    /// <summary>
    /// A shallow copy. The shortcut objects and the banner list are shared with the source, so
    /// changing them through the copy changes the original as well. _dashboardWindowWidth is not
    /// copied and stays 0 in the clone.
    /// </summary>
    public object Clone()
    {
        // The initializer bypasses the setters. A source with _isDefaultProjectEnabled false and a
        // non-null _defaultProject therefore yields a clone with both values exactly as they were,
        // with no clearing. Out-of-range raw timer values such as 0 also carry over unchanged and
        // still read as 1 on the clone.
        return new GarlelioSettings
        {
            _isDefaultProjectEnabled = _isDefaultProjectEnabled,
            _defaultProject = _defaultProject,
            _lastUsedProject = _lastUsedProject,
            _forceOffline = _forceOffline,
            _chosenTheme = _chosenTheme,
            _autoStartTimer = _autoStartTimer,
            _lastUsedEntry = _lastUsedEntry,
            _autoStopTimerLock = _autoStopTimerLock,
            _autoStopTimerSleep = _autoStopTimerSleep,
            _autoStopTimerShutdown = _autoStopTimerShutdown,
            _appBlockingDueTime = _appBlockingDueTime,
            _pomodoroTimerEnabled = _pomodoroTimerEnabled,
            _pomodoroBreakTime = _pomodoroBreakTime,
            _pomodoroTimerTime = _pomodoroTimerTime,
            _alwaysOnTop = _alwaysOnTop,
            _dashboardWindowHeight = _dashboardWindowHeight,
            _autotrackerWindowHeight = _autotrackerWindowHeight,
            _autotrackerWindowWidth = _autotrackerWindowWidth,
            _idleDetectionMinimum = _idleDetectionMinimum,
            _idleDetectionEnabled = _idleDetectionEnabled,
            _isApplicationAutoStartOn = _isApplicationAutoStartOn,
            _isReminderOn = _isReminderOn,
            _startRemindingMeAt = _startRemindingMeAt,
            _stopRemindingMeAt = _stopRemindingMeAt,
            _remindMeEveryXMinutes = _remindMeEveryXMinutes,
            _remindMeOnMonday = _remindMeOnMonday,
            _remindMeOnTuesday = _remindMeOnTuesday,
            _remindMeOnWednesday = _remindMeOnWednesday,
            _remindMeOnThursday = _remindMeOnThursday,
            _remindMeOnFriday = _remindMeOnFriday,
            _remindMeOnSaturday = _remindMeOnSaturday,
            _remindMeOnSunday = _remindMeOnSunday,
            _shutDownReminderServiceForUpdate = _shutDownReminderServiceForUpdate,
            _appLocation = _appLocation,
            _appSize = _appSize,
            _startStopTimerShortcut = _startStopTimerShortcut,
            _showHideAppShortcut = _showHideAppShortcut,
            _discardedScreenshotBanner = _discardedScreenshotBanner,
            _language = _language,
            _isHideShowShortcutChecked = _isHideShowShortcutChecked,
            _isStartStopGarlelioShortcutChecked = _isStartStopGarlelioShortcutChecked
        };
    }

    /// <summary>
    /// Turns off every switch and leaves times, sizes and strings as they are. Setting
    /// IsDefaultProjectEnabled to false also clears DefaultProject.
    /// </summary>
    public void DisableAllSettings()
    {
        // The reminder day flags and ShutDownReminderServiceForUpdate are not reset here.
        // Switching IsReminderOn back on later keeps the previously chosen weekdays.
        AlwaysOnTop = false;
        AutoStartTimer = false;
        AutoStopTimerLock = false;
        AutoStopTimerShutdown = false;
        AutoStopTimerSleep = false;
        ForceOffline = false;
        IsReminderOn = false;
        PomodoroTimerEnabled = false;
        IdleDetectionEnabled = false;
        IsApplicationAutoStartOn = false;
        // Going through the property instead of the field is what nulls DefaultProject. Writing
        // _isDefaultProjectEnabled directly would leave the project set.
        IsDefaultProjectEnabled = false;
        IsHideShowShortcutChecked = false;
        // No line here sets DefaultProject, so the order of these assignments does not change the
        // result.
        IsStartStopGarlelioShortcutChecked = false;
    }
}
