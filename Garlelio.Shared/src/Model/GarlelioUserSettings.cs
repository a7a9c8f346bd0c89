/*
 * Defines the shape of the per-user settings file and converts between it and the flat
 * GarlelioSettings view for one workspace. GarlelioUserSettings keeps general preferences in
 * property-backed fields and keeps a list of GarlelioWorkspaceSettings entries keyed by
 * WorkspaceId. GetSettings copies same-named properties into a GarlelioSettings with AutoMapper
 * and then overlays the matching workspace entry. UpdateSettings goes the other way: it turns a
 * GarlelioSettings into a fresh workspace entry and inserts it into the list or replaces the
 * existing one. Workspace lookups take the first entry whose id is equal under ordinary string
 * equality, so ids are case-sensitive.
 */
using AutoMapper;
using Garlelio.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Garlelio.Shared.Model
{
    /// <summary>
    /// Whole-user settings file contents: general preferences plus one GarlelioWorkspaceSettings
    /// entry per workspace. System.Text.Json fills it through the public properties, so a field
    /// without a property is never read back from disk.
    /// </summary>
    [Serializable]
    public class GarlelioUserSettings
    {
        /// <summary>
        /// This is the only field with an initializer. A new object starts at 10, and so does one
        /// deserialized from JSON that lacks IdleDetectionMinimum, while every other field starts
        /// at its type's default.
        /// </summary>
        private double _idleDetectionMinimum = 10;
        private bool _alwaysOnTop;
        private bool _autoStartApplication;
        private bool _autoStartTimer;
        private bool _autoStopTimerLock;
        private bool _autoStopTimerShutdown;
        private bool _autoStopTimerSleep;
        private DateTime _appBlockingDueTime;
        private double _autotrackerWindowHeight;
        private double _autotrackerWindowWidth;
        private string _chosenTheme;
        private double _dashboardWindowHeight;
        private double _dashboardWindowWidth;
        private bool _forceOffline;
        private bool _idleDetectionEnabled;
        private bool _isApplicationAutoStartOn;
        private bool _isReminderOn;
        private string _lastUsedEntry;
        private string _lastUsedProject;
        private double _pomodoroBreakTime;
        private bool _pomodoroTimerEnabled;
        private double _pomodoroTimerTime;
        private int _remindMeEveryXMinutes;
        private bool _remindMeOnFriday;
        private bool _remindMeOnMonday;
        private bool _remindMeOnSaturday;
        private bool _remindMeOnSunday;
        private bool _remindMeOnThursday;
        private bool _remindMeOnTuesday;
        private bool _remindMeOnWednesday;
        private bool _shutDownReminderServiceForUpdate;
        private DateTime _startRemindingMeAt;
        private DateTime _stopRemindingMeAt;
        /// <summary>
        /// Stays null until assigned, which is distinguishable from a stored position of (0,0).
        /// </summary>
        private Point? _appLocation;
        private Size _appSize;
        private ShortcutModel _continueStopTimerShortcut;
        private ShortcutModel _showHideAppShortcut;
        private List<string> _discardedScreenshotBanner;
        /// <summary>
        /// Null until UpdateSettings creates the list or a file supplies one. GetSettings treats
        /// null and empty the same way.
        /// </summary>
        private List<GarlelioWorkspaceSettings> _workspaceSettings;
        private Language? _language;

        public bool AlwaysOnTop { get => _alwaysOnTop; set => _alwaysOnTop = value; }
        public bool AutoStartApplication { get => _autoStartApplication; set => _autoStartApplication = value; }
        public DateTime AppBlockingDueTime { get => _appBlockingDueTime; set => _appBlockingDueTime = value; }
        public bool AutoStartTimer { get => _autoStartTimer; set => _autoStartTimer = value; }
        public bool AutoStopTimerLock { get => _autoStopTimerLock; set => _autoStopTimerLock = value; }
        public bool AutoStopTimerShutdown { get => _autoStopTimerShutdown; set => _autoStopTimerShutdown = value; }
        public bool AutoStopTimerSleep { get => _autoStopTimerSleep; set => _autoStopTimerSleep = value; }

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

        public string ChosenTheme { get => _chosenTheme; set => _chosenTheme = value; }
        public double DashboardWindowHeight { get => _dashboardWindowHeight; set => _dashboardWindowHeight = value; }
        public double DashboardWindowWidth { get => _dashboardWindowWidth; set => _dashboardWindowWidth = value; }
        public bool ForceOffline { get => _forceOffline; set => _forceOffline = value; }
        public bool IdleDetectionEnabled { get => _idleDetectionEnabled; set => _idleDetectionEnabled = value; }
        public double IdleDetectionMinimum { get => _idleDetectionMinimum; set => _idleDetectionMinimum = value; }
        public bool IsApplicationAutoStartOn { get => _isApplicationAutoStartOn; set => _isApplicationAutoStartOn = value; }
        public bool IsReminderOn { get => _isReminderOn; set => _isReminderOn = value; }
        public string LastUsedEntry { get => _lastUsedEntry; set => _lastUsedEntry = value; }
        public string LastUsedProject { get => _lastUsedProject; set => _lastUsedProject = value; }
        public double PomodoroBreakTime { get => _pomodoroBreakTime; set => _pomodoroBreakTime = value; }
        public bool PomodoroTimerEnabled { get => _pomodoroTimerEnabled; set => _pomodoroTimerEnabled = value; }
        public double PomodoroTimerTime { get => _pomodoroTimerTime; set => _pomodoroTimerTime = value; }
        public int RemindMeEveryXMinutes { get => _remindMeEveryXMinutes; set => _remindMeEveryXMinutes = value; }
        public bool RemindMeOnFriday { get => _remindMeOnFriday; set => _remindMeOnFriday = value; }
        public bool RemindMeOnMonday { get => _remindMeOnMonday; set => _remindMeOnMonday = value; }
        public bool RemindMeOnSaturday { get => _remindMeOnSaturday; set => _remindMeOnSaturday = value; }
        public bool RemindMeOnSunday { get => _remindMeOnSunday; set => _remindMeOnSunday = value; }
        public bool RemindMeOnThursday { get => _remindMeOnThursday; set => _remindMeOnThursday = value; }
        public bool RemindMeOnTuesday { get => _remindMeOnTuesday; set => _remindMeOnTuesday = value; }
        public bool RemindMeOnWednesday { get => _remindMeOnWednesday; set => _remindMeOnWednesday = value; }

        public bool ShutDownReminderServiceForUpdate
        {
            get => _shutDownReminderServiceForUpdate;
            set => _shutDownReminderServiceForUpdate = value;
        }

        public DateTime StartRemindingMeAt { get => _startRemindingMeAt; set => _startRemindingMeAt = value; }
        public DateTime StopRemindingMeAt { get => _stopRemindingMeAt; set => _stopRemindingMeAt = value; }
        public List<GarlelioWorkspaceSettings> WorkspaceSettings { get => _workspaceSettings; set => _workspaceSettings = value; }
        public Point? AppLocation { get => _appLocation; set => _appLocation = value; }
        public Size AppSize { get => _appSize; set => _appSize = value; }
        public ShortcutModel ContinueStopTimerShortcut { get => _continueStopTimerShortcut; set => _continueStopTimerShortcut = value; }
        public ShortcutModel ShowHideAppShortcut { get => _showHideAppShortcut; set => _showHideAppShortcut = value; }
        public List<string> DiscardedScreenshotBanner { get => _discardedScreenshotBanner; set => _discardedScreenshotBanner = value; }
        public Language? Language { get => _language; set => _language = value; }

        /// <summary>
        /// Builds the flat GarlelioSettings view for one workspace: every matching property is copied
        /// from this object, then the per-workspace values overlay it.
        /// </summary>
        public GarlelioSettings GetSettings(string workspaceId)
        {
            // A new mapper configuration is built on each call. It copies every property whose
            // name matches on GarlelioSettings, so the top-level LastUsedProject and LastUsedEntry
            // land here first and may be replaced below.
            var settings = new Mapper(new MapperConfiguration(cfg => cfg.CreateMap<GarlelioUserSettings, GarlelioSettings>())).Map<GarlelioSettings>(this);
            // With no workspace entries at all, the mapped general values are returned untouched,
            // including the top-level last-used project and entry.
            if (_workspaceSettings?.Count > 0)
            {
                // If several entries share the id, only the first one is used.
                var setting = _workspaceSettings.FirstOrDefault(s => s.WorkspaceId == workspaceId);
                if (setting != null)
                {
                    settings.DefaultProject = setting.DefaultProject;
                    settings.IsDefaultProjectEnabled = setting.IsDefaultProjectEnabled;
                    settings.LastUsedProject = setting.LastUsedProject;
                    settings.LastUsedEntry = setting.LastUsedEntry;
                    settings.PomodoroBreakRunningEntry = setting.PomodoroBreakRunningEntry;
                }
                else
                {
                    // An unknown workspace gets empty strings for these three, so the top-level
                    // values mapped above are not returned for it. IsDefaultProjectEnabled and
                    // PomodoroBreakRunningEntry keep whatever the mapping produced.
                    settings.DefaultProject = string.Empty;
                    settings.LastUsedProject = string.Empty;
                    settings.LastUsedEntry = string.Empty;
                }
            }
            return settings;
        }

        public void UpdateSettings(GarlelioSettings input, string workspaceId)
        {
            // The list is created on demand so that a file without workspace entries can still
            // receive one.
            if (_workspaceSettings == null)
            {
                _workspaceSettings = new List<GarlelioWorkspaceSettings>();
            }
            // update only records whether an entry already exists. The entry object is rebuilt
            // from input in both cases, so no field of the old entry survives.
            bool update = true;
            var setting = _workspaceSettings.FirstOrDefault(s => s.WorkspaceId == workspaceId);
            if (setting == null)
            {
                update = false;
            }
            // Copies every same-named property from input onto a new entry. WorkspaceId is then
            // forced to the parameter, and LastUsedProject comes from this object's own top-level
            // property, not from input. In SettingsManager.SaveSettings this object was just
            // mapped from the same input, so the two agree. During migration in
            // SettingsManager.GetSettings this object is fresh, so the value is null.
            setting = new Mapper(new MapperConfiguration(cfg => cfg.CreateMap<GarlelioSettings, GarlelioWorkspaceSettings>())).Map<GarlelioWorkspaceSettings>(input);
            setting.WorkspaceId = workspaceId;
            setting.LastUsedProject = LastUsedProject;
            if (!update)
            {
                // A new workspace's entry is appended at the end of the list.
                _workspaceSettings.Add(setting);
                return;
            }
            if (_workspaceSettings?.FirstOrDefault(s => s.WorkspaceId == workspaceId) != null)
            {
                // Replaces the first entry with this id at its own index, which keeps list order.
                // Any later duplicates are left as they are.
                for (int i = 0; i < _workspaceSettings.Count; i++)
                {
                    if (_workspaceSettings[i].WorkspaceId == workspaceId)
                    {
                        _workspaceSettings[i] = setting;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds one workspace's values within the user settings file. WorkspaceId is the key that
    /// GetSettings and UpdateSettings match on.
    /// </summary>
    [Serializable]
    public class GarlelioWorkspaceSettings
    {
        private string _defaultProject;
        private bool _isDefaultProjectEnabled;
        private string _lastUsedEntry;
        private string _lastUsedProject;
        private bool _pomodoroBreakRunningEntry;
        private string _workspaceId;

        public string DefaultProject { get => _defaultProject; set => _defaultProject = value; }
        public bool IsDefaultProjectEnabled { get => _isDefaultProjectEnabled; set => _isDefaultProjectEnabled = value; }
        public string LastUsedEntry { get => _lastUsedEntry; set => _lastUsedEntry = value; }
        public string LastUsedProject { get => _lastUsedProject; set => _lastUsedProject = value; }
        public bool PomodoroBreakRunningEntry { get => _pomodoroBreakRunningEntry; set => _pomodoroBreakRunningEntry = value; }
        public string WorkspaceId { get => _workspaceId; set => _workspaceId = value; }
    }

    /// <summary>
    /// Plain holder for a group name and an id, both auto-properties.
    /// </summary>
    [Serializable]
    public class ProjectUIStore
    {
        public string GroupName { get; set; }
        public string id { get; set; }
    }
}
