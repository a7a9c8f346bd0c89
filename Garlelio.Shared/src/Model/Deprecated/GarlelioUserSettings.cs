/*
 * Holds legacy user settings as a serializable object with one backing field per property, plus a
 * list of per-workspace records keyed by workspace id. GetSettings flattens them into a
 * GarlelioSettings for one workspace: AutoMapper copies the same-named members, then the matching
 * workspace record is laid over them. UpdateSettings goes the other way, mapping a
 * GarlelioSettings into a fresh workspace record and then adding it to the list or replacing the
 * existing one. Both methods share _workspaceSettings, which stays null until UpdateSettings
 * creates it or a caller assigns it. Each lookup takes the first record whose id matches.
 */
using AutoMapper;
using Garlelio.Shared.Enums;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Garlelio.Shared.Model.Deprecated
{
    /// <summary>
    /// Legacy per-user settings, marked serializable so the binary form holds the backing fields
    /// below; per-workspace values live in WorkspaceSettings.
    /// </summary>
    [Serializable]
    public class GarlelioUserSettings
    {
        /// <summary>
        /// These private fields, not the properties, make up the [Serializable] form, so renaming
        /// or retyping one affects how data stored earlier is read back.
        /// </summary>
        private bool _alwaysOnTop = false;
        private DateTime _appBlockingDueTime;
        /// <summary>
        /// Nullable, so an instance that never had a location set carries null here rather than a
        /// point at the origin.
        /// </summary>
        private Point? _appLocation;
        private Size _appSize;
        private bool _autoStartApplication;
        private bool _autoStartTimer = false;
        private bool _autoStopTimerLock;
        private bool _autoStopTimerShutdown;
        private bool _autoStopTimerSleep;
        private double _autotrackerWindowHeight = 0;
        private double _autotrackerWindowWidth = 0;

        private string _chosenTheme;
        private double _dashboardWindowHeight;
        private double _dashboardWindowWidth;
        private List<string> _discardedScreenshotBanner;
        private bool _forceOffline;

        private bool _idleDetectionEnabled = false;
        /// <summary>
        /// Defaults here are what a freshly created instance carries before any stored value is
        /// applied.
        /// </summary>
        private double _idleDetectionMinimum = 5;
        private bool _isApplicationAutoStartOn;

        private bool _isHideShowShortcutChecked;

        private bool _isReminderOn = false;
        private bool _isStartStopGarlelioShortcutChecked;
        /// <summary>
        /// Null until a language is assigned; no default language is chosen here.
        /// </summary>
        private Language? _language = null;
        private string _lastUsedEntry;
        private string _lastUsedProject;
        /// <summary>
        /// The defaults of 5 and 25 for the pomodoro values, and 10 for _remindMeEveryXMinutes,
        /// apply only to new instances; no range is enforced on any of them.
        /// </summary>
        private double _pomodoroBreakTime = 5;
        private bool _pomodoroTimerEnabled = false;
        private double _pomodoroTimerTime = 25;

        private int _remindMeEveryXMinutes = 10;
        /// <summary>
        /// The seven weekday flags are independent booleans, all false on a new instance.
        /// </summary>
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
        /// With no initializer, _startRemindingMeAt and _stopRemindingMeAt start as
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _startRemindingMeAt;

        private ShortcutModel _startStopTimerShortcut;
        private DateTime _stopRemindingMeAt;

        /// <summary>
        /// Null on a new instance. GetSettings treats null like an empty list, and UpdateSettings
        /// creates the list on first use. Nothing here stops two entries from sharing one
        /// WorkspaceId.
        /// </summary>
        private List<GarlelioWorkspaceSettings> _workspaceSettings;

        /// <summary>
        /// Each property passes straight through to its field with no validation or change
        /// notification, so any value, null or negative included, is stored as given.
        /// </summary>
        public bool AlwaysOnTop { get => _alwaysOnTop; set => _alwaysOnTop = value; }

        public DateTime AppBlockingDueTime { get => _appBlockingDueTime; set => _appBlockingDueTime = value; }

        public Point? AppLocation { get => _appLocation; set => _appLocation = value; }

        public Size AppSize { get => _appSize; set => _appSize = value; }

        public bool AutoStartApplication { get => _autoStartApplication; set => _autoStartApplication = value; }

        public bool AutoStartTimer { get => _autoStartTimer; set => _autoStartTimer = value; }

        public bool AutoStopTimerLock { get => _autoStopTimerLock; set => _autoStopTimerLock = value; }

        public bool AutoStopTimerShutdown { get => _autoStopTimerShutdown; set => _autoStopTimerShutdown = value; }

        public bool AutoStopTimerSleep { get => _autoStopTimerSleep; set => _autoStopTimerSleep = value; }

        public double AutotrackerWindowHeight { get => _autotrackerWindowHeight; set => _autotrackerWindowHeight = value; }

        public double AutotrackerWindowWidth { get => _autotrackerWindowWidth; set => _autotrackerWindowWidth = value; }

        public string ChosenTheme { get => _chosenTheme; set => _chosenTheme = value; }

        public double DashboardWindowHeight { get => _dashboardWindowHeight; set => _dashboardWindowHeight = value; }

        public double DashboardWindowWidth { get => _dashboardWindowWidth; set => _dashboardWindowWidth = value; }

        public List<string> DiscardedScreenshotBanner { get => _discardedScreenshotBanner; set => _discardedScreenshotBanner = value; }

        public bool ForceOffline { get => _forceOffline; set => _forceOffline = value; }

        public bool IdleDetectionEnabled { get => _idleDetectionEnabled; set => _idleDetectionEnabled = value; }

        public double IdleDetectionMinimum { get => _idleDetectionMinimum; set => _idleDetectionMinimum = value; }

        public bool IsApplicationAutoStartOn { get => _isApplicationAutoStartOn; set => _isApplicationAutoStartOn = value; }

        public bool IsHideShowShortcutChecked { get => _isHideShowShortcutChecked; set => _isHideShowShortcutChecked = value; }

        public bool IsReminderOn { get => _isReminderOn; set => _isReminderOn = value; }

        public bool IsStartStopGarlelioShortcutChecked { get => _isStartStopGarlelioShortcutChecked; set => _isStartStopGarlelioShortcutChecked = value; }

        public Language? Language { get => _language; set => _language = value; }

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

        public ShortcutModel ShowHideAppShortcut { get => _showHideAppShortcut; set => _showHideAppShortcut = value; }

        public bool ShutDownReminderServiceForUpdate { get => _shutDownReminderServiceForUpdate; set => _shutDownReminderServiceForUpdate = value; }

        public DateTime StartRemindingMeAt { get => _startRemindingMeAt; set => _startRemindingMeAt = value; }

        public ShortcutModel StartStopTimerShortcut { get => _startStopTimerShortcut; set => _startStopTimerShortcut = value; }

        public DateTime StopRemindingMeAt { get => _stopRemindingMeAt; set => _stopRemindingMeAt = value; }

        /// <summary>
        /// Assigning this replaces the list instance that GetSettings and UpdateSettings both
        /// search, so later updates go into the assigned list.
        /// </summary>
        public List<GarlelioWorkspaceSettings> WorkspaceSettings { get => _workspaceSettings; set => _workspaceSettings = value; }

        /// <summary>
        /// Builds the flat settings for one workspace: all user fields are mapped first, then the
        /// four per-workspace fields are overlaid.
        /// </summary>
        public GarlelioSettings GetSettings(string workspaceId)
        {
            // A new mapper configuration is built on every call; only the members that AutoMapper
            // matches by name between the two types are copied.
            var userSettings = new Mapper(new MapperConfiguration(cfg =>
            {
                // GarlelioUserSettings has no DefaultProject or IsDefaultProjectEnabled, so those
                // destination members keep whatever a new GarlelioSettings starts with, unless the
                // workspace overlay below sets them.
                cfg.CreateMap<GarlelioUserSettings, GarlelioSettings>();
            })).Map<GarlelioSettings>(this);

            // With no workspace list, or an empty one, the user-level LastUsedProject and
            // LastUsedEntry are returned as they are.
            if (!(_workspaceSettings?.Count > 0))
            {
                // Example: if _workspaceSettings is null and the user-level LastUsedProject is
                // set, that value is returned. If the list holds only workspace A and B is
                // requested, the else branch below blanks it instead.
                return userSettings;
            }

            // Only the first entry for a workspace id is read, so any duplicates after it are
            // ignored.
            var wsSettingsForGivenWorkspace = _workspaceSettings.FirstOrDefault(s => s.WorkspaceId == workspaceId);

            if (wsSettingsForGivenWorkspace != null)
            {
                // A matching record overwrites all four fields, with null for any string the
                // record never had set.
                userSettings.DefaultProject = wsSettingsForGivenWorkspace.DefaultProject;
                userSettings.IsDefaultProjectEnabled = wsSettingsForGivenWorkspace.IsDefaultProjectEnabled;
                userSettings.LastUsedProject = wsSettingsForGivenWorkspace.LastUsedProject;
                userSettings.LastUsedEntry = wsSettingsForGivenWorkspace.LastUsedEntry;
            }
            else
            {
                // This id has no record in a non-empty list, so the three string fields become
                // empty strings, not null. IsDefaultProjectEnabled keeps whatever value the
                // mapping left in it.
                userSettings.DefaultProject = string.Empty;
                userSettings.LastUsedProject = string.Empty;
                userSettings.LastUsedEntry = string.Empty;
            }

            return userSettings;
        }

        /// <summary>
        /// Stores the workspace-specific part of input under workspaceId, either adding a new
        /// record or replacing the existing one.
        /// </summary>
        public void UpdateSettings(GarlelioSettings input, string workspaceId)
        {
            // Creating the list here lets UpdateSettings be the first call on a fresh instance;
            // later GetSettings calls then take the workspace path.
            if (_workspaceSettings == null)
            {
                _workspaceSettings = new List<GarlelioWorkspaceSettings>();
            }

            var isInWorkspaceSettings = true;
            // The lookup only decides between adding and replacing. The record it finds is
            // discarded and never merged into the new one.
            var wsSettingsForGivenWorkspace = _workspaceSettings.FirstOrDefault(s => s.WorkspaceId == workspaceId);

            if (wsSettingsForGivenWorkspace == null)
            {
                isInWorkspaceSettings = false;
            }

            // The stored record is always a freshly mapped object, so fields not present in input
            // are not carried over from the previous record.
            wsSettingsForGivenWorkspace = new Mapper(new MapperConfiguration(cfg =>
            {
                // Only members whose names match between GarlelioSettings and
                // GarlelioWorkspaceSettings are copied; any other members of input are not stored
                // in the workspace record.
                cfg.CreateMap<GarlelioSettings, GarlelioWorkspaceSettings>();
            })).Map<GarlelioWorkspaceSettings>(input);

            // The id is set after mapping, so the stored record is always keyed by the workspaceId
            // argument, whatever value the mapping may have placed there.
            wsSettingsForGivenWorkspace.WorkspaceId = workspaceId;
            // LastUsedProject is taken from input, so the workspace record keeps the value passed
            // in.
            wsSettingsForGivenWorkspace.LastUsedProject = input.LastUsedProject;

            if (!isInWorkspaceSettings)
            {
                // New records are appended at the end, so list order follows the order in which
                // workspaces were first stored.
                _workspaceSettings.Add(wsSettingsForGivenWorkspace);
            }
            else if (_workspaceSettings?.FirstOrDefault(s => s.WorkspaceId == workspaceId) != null)
            {
                // Only the first record with a matching id is replaced; the loop returns straight
                // after that.
                for (var i = 0; i < _workspaceSettings.Count; i++)
                {
                    // This uses the same ordinal == comparison as the FirstOrDefault lookups, so
                    // the record found above is the one replaced. A null workspaceId matches a
                    // record whose id is null.
                    if (_workspaceSettings[i].WorkspaceId == workspaceId)
                    {
                        _workspaceSettings[i] = wsSettingsForGivenWorkspace;
                        // Returning here skips later records with the same id. They keep their old
                        // values, and GetSettings never reads them because it also stops at the
                        // first match.
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-workspace overrides. WorkspaceId is the key that GetSettings and UpdateSettings match
    /// on, compared with ordinal string equality.
    /// </summary>
    [Serializable]
    public class GarlelioWorkspaceSettings
    {
        /// <summary>
        /// All string fields start as null, so a record that has only WorkspaceId set passes null
        /// values on to GetSettings.
        /// </summary>
        private string _defaultProject = null;
        private bool _isDefaultProjectEnabled;
        private string _lastUsedEntry = null;
        private string _lastUsedProject = null;
        private string _workspaceId = null;

        public string DefaultProject { get => _defaultProject; set => _defaultProject = value; }

        public bool IsDefaultProjectEnabled { get => _isDefaultProjectEnabled; set => _isDefaultProjectEnabled = value; }

        public string LastUsedEntry { get => _lastUsedEntry; set => _lastUsedEntry = value; }

        public string LastUsedProject { get => _lastUsedProject; set => _lastUsedProject = value; }

        public string WorkspaceId { get => _workspaceId; set => _workspaceId = value; }
    }
}
