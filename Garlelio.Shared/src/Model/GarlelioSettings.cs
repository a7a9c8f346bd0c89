/*
 * Stores user preferences as private fields behind get/set properties, with [Serializable] so the
 * whole object can be persisted as a unit. Except IsDefaultProjectEnabled, whose setter clears
 * DefaultProject when switched off, each property is a plain store with no range checks, so
 * whatever a caller writes is read back unchanged. Clone copies state field by field into a new
 * instance without running setters. DisableAllSettings switches feature flags off through the
 * properties, so the default-project rule runs there as well.
 */
using System.Drawing;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Interfaces;
using ICloneable = System.ICloneable;

namespace Garlelio.Shared.Model
{
    /// <summary>
    /// User settings. Clone copies each field, so list and shortcut fields end up shared between
    /// the copy and the original.
    /// </summary>
    [Serializable]
    public class GarlelioSettings : ICloneable
    {
        /// <summary>
        /// Boolean flags default to false. DisableAllSettings resets eleven of them.
        /// PomodoroBreakRunningEntry, the seven weekday flags and ShutDownReminderServiceForUpdate
        /// keep their values.
        /// </summary>
        private bool _alwaysOnTop;
        private bool _autoStartTimer;

        private bool _autoStopTimerLock;

        private bool _autoStopTimerShutdown;
        /// <summary>
        /// There is no initializer, so this starts at DateTime.MinValue, which compares as earlier
        /// than any real time.
        /// </summary>
        private DateTime _appBlockingDueTime;

        private bool _autoStopTimerSleep;
        /// <summary>
        /// Window dimensions are doubles with no bounds, and each reads 0 until it is set.
        /// </summary>
        private double _autotrackerWindowHeight;
        private double _autotrackerWindowWidth;
        /// <summary>
        /// String fields have no initializers and stay null until assigned. Nothing in this class
        /// supplies defaults for them.
        /// </summary>
        private string _chosenTheme;

        private double _dashboardWindowHeight;
        private double _dashboardWindowWidth;
        private string _defaultProject;
        private bool _forceOffline;
        /// <summary>
        /// The default is 10, used when nothing else sets it.
        /// </summary>
        private double _idleDetectionMinimum = 10;
        private bool _idleDetectionEnabled;
        private bool _isApplicationAutoStartOn;
        private bool _isDefaultProjectEnabled;
        private bool _isReminderOn;

        private string _lastUsedEntry;
        private string _lastUsedProject;

        private bool _pomodoroBreakRunningEntry;
        /// <summary>
        /// The pomodoro lengths are doubles that start at 0. Fractional values such as 2.5 are
        /// stored and returned as given, with no rounding.
        /// </summary>
        private double _pomodoroBreakTime;
        private bool _pomodoroTimerEnabled;
        private double _pomodoroTimerTime;
        /// <summary>
        /// Stays 0 unless set. Zero gives a zero timer interval and makes every elapsed-time check
        /// pass.
        /// </summary>
        private int _remindMeEveryXMinutes;

        private bool _remindMeOnFriday;

        private bool _remindMeOnMonday;

        private bool _remindMeOnSaturday;

        private bool _remindMeOnSunday;

        private bool _remindMeOnThursday;

        private bool _remindMeOnTuesday;

        private bool _remindMeOnWednesday;
        private bool _shutDownReminderServiceForUpdate;
        /// <summary>
        /// The reminder bounds default to DateTime.MinValue and are stored independently of each
        /// other.
        /// </summary>
        private DateTime _startRemindingMeAt;
        private DateTime _stopRemindingMeAt;
        /// <summary>
        /// Null means no saved window position, while the Size struct below defaults to 0 by 0
        /// instead.
        /// </summary>
        private Point? _appLocation;
        private Size _appSize;
        private ShortcutModel _continueStopTimerShortcut;
        private ShortcutModel _showHideAppShortcut;
        /// <summary>
        /// Null until a caller assigns a list. The getter hands out the same instance, so adding to
        /// the result changes these settings and any clone that shares the list.
        /// </summary>
        private List<string> _discardedScreenshotBanner;
        /// <summary>
        /// Nullable, so an unset language is null rather than a default enum value.
        /// </summary>
        private Language? _language;

        public bool AlwaysOnTop
        {
            get => _alwaysOnTop;
            set => _alwaysOnTop = value;
        }

        public bool AutoStartTimer
        {
            get => _autoStartTimer;
            set => _autoStartTimer = value;
        }

        public DateTime AppBlockingDueTime
        {
            get => _appBlockingDueTime;
            set => _appBlockingDueTime = value;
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
        /// Read and written raw. A stored 0 or -3 comes back as 0 or -3, so any range rule has to
        /// be applied where the value is set or used.
        /// </summary>
        public double IdleDetectionMinimum
        {
            get => _idleDetectionMinimum;
            set => _idleDetectionMinimum = value;
        }

        public bool IsApplicationAutoStartOn
        {
            get => _isApplicationAutoStartOn;
            set => _isApplicationAutoStartOn = value;
        }

        public bool IsDefaultProjectEnabled
        {
            // Setting true leaves DefaultProject untouched. After an off-then-on sequence the
            // project is therefore null until one is chosen again.
            get => _isDefaultProjectEnabled;
            // Turning this off also clears DefaultProject, so a disabled default project never
            // keeps a stale value.
            set
            {
                _isDefaultProjectEnabled = value;

                if (!value)
                {
                    // This goes through the DefaultProject property, whose setter is a plain
                    // store, so the effect equals clearing the field.
                    DefaultProject = null;
                }
            }
        }

        public bool IsReminderOn
        {
            get => _isReminderOn;
            set => _isReminderOn = value;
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

        public bool PomodoroBreakRunningEntry
        {
            get => _pomodoroBreakRunningEntry;
            set => _pomodoroBreakRunningEntry = value;
        }

        public double PomodoroBreakTime
        {
            get => _pomodoroBreakTime;
            set => _pomodoroBreakTime = value;
        }

        public bool PomodoroTimerEnabled
        {
            get => _pomodoroTimerEnabled;
            set => _pomodoroTimerEnabled = value;
        }

        public double PomodoroTimerTime
        {
            get => _pomodoroTimerTime;
            set => _pomodoroTimerTime = value;
        }

        public int RemindMeEveryXMinutes
        {
            get => _remindMeEveryXMinutes;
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

        public ShortcutModel ContinueStopTimerShortcut
        {
            get => _continueStopTimerShortcut;
            set => _continueStopTimerShortcut = value;
        }
        public ShortcutModel ShowHideAppShortcut
        {
            get => _showHideAppShortcut;
            set => _showHideAppShortcut = value;
        }

        public List<string> DiscardedScreenshotBanner
        {
            get => _discardedScreenshotBanner;
            set => _discardedScreenshotBanner = value;
        }

        public Language? Language
        {
            get => _language;
            set => _language = value;
        }

        /// <summary>
        /// Value-typed fields such as times, sizes, Point? and the numbers are duplicated, while
        /// strings and the banner list are shared. Assigning a new value through a property on
        /// either object later does not affect the other; only mutating a shared list does.
        /// </summary>
        public object Clone()
        {
            // Assigns backing fields directly, so property setter logic is skipped and
            // DefaultProject stays unchanged even when disabled.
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
                _pomodoroBreakRunningEntry = _pomodoroBreakRunningEntry,
                _autoStopTimerSleep = _autoStopTimerSleep,
                _autoStopTimerShutdown = _autoStopTimerShutdown,
                _appBlockingDueTime = _appBlockingDueTime,
                _pomodoroTimerEnabled = _pomodoroTimerEnabled,
                _pomodoroBreakTime = _pomodoroBreakTime,
                _pomodoroTimerTime = _pomodoroTimerTime,
                _alwaysOnTop = _alwaysOnTop,
                _dashboardWindowHeight = _dashboardWindowHeight,
                _dashboardWindowWidth = _dashboardWindowWidth,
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
                _continueStopTimerShortcut = _continueStopTimerShortcut,
                _showHideAppShortcut = _showHideAppShortcut,
                _discardedScreenshotBanner = _discardedScreenshotBanner,
                _language = _language
            };
        }

        /// <summary>
        /// Turns off the feature switches only. Stored values such as times, sizes and shortcuts
        /// are left unchanged. Because it goes through the IsDefaultProjectEnabled setter,
        /// DefaultProject is also cleared.
        /// </summary>
        public void DisableAllSettings()
        {
            // IdleDetectionMinimum, the pomodoro lengths, reminder times and weekdays, window
            // geometry and Language survive this call, so turning a feature back on restores its
            // earlier configuration.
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
            // Nothing earlier in this method sets DefaultProject, so the position of this line
            // does not change the outcome.
            IsDefaultProjectEnabled = false;
        }
    }
}
