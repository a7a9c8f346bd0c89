/*
 * Holds values shared across the app: status, plan and role strings, event-path and feature-label
 * string pairs, default and minimum numeric settings, sizes, date patterns, color palettes and a
 * language-to-code map. The const entries are compile-time constants, inlined into every assembly
 * that reads them, so changing one means rebuilding those assemblies. The version, lists and
 * dictionary are static readonly and are built once at type initialization. The lists and
 * dictionary themselves stay mutable, so a change made through one of them is seen by every
 * reader.
 */
namespace Garlelio.Shared.Helpers;

using Garlelio.Shared.Enums;
using System.Collections.Generic;
using System.Reflection;

public static class ApplicationConstants
{
  /// <summary>
  /// GetExecutingAssembly is the assembly holding this class, so this is this shared library's
  /// version and not necessarily the launching app's. ToString(3) keeps major, minor and build and
  /// drops the revision. The field is null when the assembly has no version.
  /// </summary>
  public static readonly string? AppVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);

  // Constants that should not be changed by user
  public const string ACTIVE = "ACTIVE";
  /// <summary>
  /// Has the same text as ACTIVE, so the two compare equal wherever a status string is checked.
  /// </summary>
  public const string ACTIVE_STATUS = "ACTIVE";
  public const string ADD_MISSING_TIMER = "addMissingTime";
  /// <summary>
  /// Each _EVENT string is a path whose steps are joined by " &gt; ", and the _FEATURE constant
  /// beside it holds a shorter label for the same action.
  /// </summary>
  public const string ADD_NEW_PROJECT_EVENT = "Time Entry > Projects > Add";
  public const string ADD_NEW_PROJECT_FEATURE = "Add New Project";
  public const string ADD_SELECTED_EVENT = "Autotracker > Add Selected";
  public const string ADD_SELECTED_FEATURE = "Add Selected";
  public const string ADD_TIME_ENTRY_MANUAL_EVENT = "Time Tracker > Manual Add > Add";
  public const string ADD_TIME_ENTRY_MANUAL_FEATURE = "Add Time Entry Manual";
  /// <summary>
  /// The default of 15 lies above the AT_MIN_SECONDS floor of 10.
  /// </summary>
  public const int AT_DEFAULT_SECONDS = 15;
  public const int AT_MIN_SECONDS = 10;
  public const string AGGREGATE_TIME_VIEW_MODE = "AGGREGATED_TIME_VIEW";
  public const string SENSITIVE_TIME_VIEW_MODE = "TIME_SENSITIVE_VIEW";
  /// <summary>
  /// 180000 milliseconds is three minutes.
  /// </summary>
  public const int AT_UPDATE_TRACKING_ITEM_INTERVAL_MILISECONDS = 180000;
  /// <summary>
  /// The group table starts 400 wide and may shrink to 260, which is also the search control's
  /// width.
  /// </summary>
  public const double AT_GROUP_TABLE_DEFAULT_WIDTH = 400;
  public const double AT_GROUP_TABLE_MIN_WIDTH = 260;
  public const double AT_SEARCH_CONTROL_WIDTH = 260;
  /// <summary>
  /// These are two layouts for one timestamp: V1 is month-first to the minute, and V2 is year-first
  /// to the second. In .NET custom formats HH is the 24-hour clock and MM is the month, while mm is
  /// minutes.
  /// </summary>
  public const string AT_ITEM_FULL_DATE_FORMAT_V1 = "MM/dd/yyyy HH:mm";
  public const string AT_ITEM_FULL_DATE_FORMAT_V2 = "yyyy-MM-dd HH:mm:ss";
  public const int AUTO_TRACKER_RETENTION_PERIOD = 45;
  public const string AUTOTRACKER_MODULE = "Autotracker";
  public const string BRAVE = "Brave";
  public const string BREAK = "BREAK";
  public const string BREAK_MODULE = "Break";
  public const string BUNDLE_PLAN = "BUNDLE";
  public const string CALENDAR_NEXT_EVENT = "Calendar > Next";
  public const string CALENDAR_NEXT_FEATURE = "Calendar Next";
  public const string CALENDAR_PREVIOUS_EVENT = "Calendar > Previous";
  public const string CALENDAR_PREVIOUS_FEATURE = "Clendar Previous";
  public const string CALENDAR_SELECT_EVENT = "Calendar > Open > Select Date";
  public const string CALENDAR_SELECT_FEATURE = "Calendar Select";
  public const string CALENDAR_TODAY_EVENT = "Calendar > Today";
  public const string CALENDAR_TODAY_FEATURE = "Caledar Today";
  public const string CONTINUE_LAST = "continueLast";
  public const string CONTINUE_TIME_ENTRY_EVENT = "Time Entry > Continue";
  public const string CONTINUE_TIME_ENTRY_FEATURE = "Continue Time Entry";
  public const string CUSTOM_FIELDS = "custom-fields";
  public const string DARK_THEME = "Dark";
  public const string DARK_THEME_ASSETS_PATH = "/Assets/DarkTheme";
  public const string DASH = "-";
  /// <summary>
  /// The default height of 700 sits above the 500 minimum. LIGHT_DASHBOARD_HEIGHT further down is a
  /// separate, much smaller height of 48.
  /// </summary>
  public const double DASHBOARD_DEFAULT_HEIGHT = 700;
  public const double DASHBOARD_MIN_WIDTH = 400;
  public const double DASHBOARD_MIN_HEIGHT = 500;
  /// <summary>
  /// yyyy-MM-dd puts the year first with zero-padded month and day, so these strings sort in date
  /// order as plain text.
  /// </summary>
  public const string DATA_MANAGER_DATE_FORMAT = "yyyy-MM-dd";
  public const string DEFAULT_THEME = "Default";
  public const string DELETE_SELECTED_EVENT = "Autotracker > Delete Selected";
  public const string DELETE_SELECTED_FEATURE = "Delete Selected";
  public const string DESCRIPTION = "description";
  public const string DESKTOP = "Desktop";
  public const string DISCARD_TIME_ENTRY_EVENT = "Time Tracker > Discard";
  public const string DISCARD_TIME_ENTRY_FEATURE = "Discard Time Entry";
  public const string EMPTY_COMBO_BOX_ELEMENT_COLOR = "#838383";
  public const string ENTERPRISE_PLAN = "ENTERPRISE";
  public const string GLOBAL_SERVER = "GLOBAL";
  public const string GOOGLE_CHROME = "Google Chrome";
  public const string GROUP_VIEW_COLLAPSE_EVENT = "Autotracker > Collapse Group View";
  public const string GROUP_VIEW_COLLAPSE_FEATURE = "Group View Collapse";
  public const string GROUP_VIEW_EXPAND_EVENT = "Autotracker > Expand Group View";
  public const string GROUP_VIEW_EXPAND_FEATURE = "Group View Expand";
  public const string GROUP_VIEW_SELECT_EVENT = "Group View > Select Item";
  public const string GROUP_VIEW_SELECT_FEATURE = "Group View Select";
  public const string HOLIDAY = "HOLIDAY";
  public const int IDLE_MINIMUM_DEFAULT = 5;
  public const string INACTIVE = "INACTIVE";
  public const string INVISIBLE_STATUS = "INVISIBLE";
  public const double LIGHT_DASHBOARD_HEIGHT = 48;
  public const string LIGHT_THEME = "Light";
  public const string LIGHT_THEME_ASSETS_PATH = "/Assets/LightTheme";
  public const int MAX_DESCRIPTION_LENGTH = 3000;
  public const string MERGE_SELECTED_EVENT = "Autotracker > Merge Selected";
  public const string MERGE_SELECTED_FEATURE = "Merge Selected";
  public const string MICROSOFT_EDGE = "Microsoft Edge";
  public const string MOZILLA_FIREFOX = "Mozilla Firefox";
  // Debounce window for NetworkChange events.
  public const int NETWORK_CHANGE_DEBOUNCE_SECONDS = 4;
  /// <summary>
  /// At 60 seconds, this interval is fifteen times the 4-second network-change debounce window
  /// above.
  /// </summary>
  public const int CONNECTION_RECOVERY_CHECK_INTERVAL_SECONDS = 60;
  public const string NEW_ENTRY_ID = "new_";
  public const string OPEN_AUTOTRACKER_EVENT = "Garlelio > Open Autotracker";
  public const string OPEN_AUTOTRACKER_FEATURE = "Open Autotracker";
  public const string PENDING = "PENDING";
  public const int POMODORO_BREAK_LENGTH_DEFAULT = 5;
  public const int POMODORO_SESSION_LENGTH_DEFAULT = 25;
  public const string PRO_PLAN = "PRO";
  public const string FREE_2026_PLAN = "FREE_2026";
  public const string PROJECT = "project";
  public const string PROJECT_MANAGER_ROLE = "PROJECT_MANAGER";
  public const string REGULAR = "REGULAR";
  public const int REMINDERS_INTERVAL_DEFAULT = 10;
  public const string REPO_NAME = "renranix";
  /// <summary>
  /// REPORTS, TRACKER and WEB_USER_SETTINGS are relative paths starting with "/" and carry no host
  /// part.
  /// </summary>
  public const string REPORTS = "/reports/summary";
  public const string REQUIRE_STOPPED = "REQUIRE_STOPPED";
  public const string SEARCH_FILTER_EVENT = "Autotracker > Search";
  public const string SEARCH_FILTER_FEATURE = "Search Filter";
  public const int SHOW_TIME_ENTRIES_SENDING_TO_SERVER_MIN_COUNT = 10;
  public const int SPLIT_ENTRY_MIN_MINUTES = 2;
  public const string START_AUTOTRACKER_EVENT = "Autotracker > Start";
  public const string START_AUTOTRACKER_FEATURE = "Start Autotracker";
  public const string START_BREAK = "startBreak";
  public const string START_POMODORO_TIMER = "startPomodoroTimer";
  public const string START_THE_BREAK_EVENT = "Break > Start";
  public const string START_THE_BREAK_FEATURE = "Start The Break";
  public const string START_THE_TRACKER_EVENT = "Time Tracker > Start";
  public const string START_THE_TRACKER_FEATURE = "Start The Tracker";
  public const string START_TIMER = "startTimer";
  public const string STOP_AUTOTRACKER_EVENT = "Autotracker > Stop";
  public const string STOP_AUTOTRACKER_FEATURE = "Stop Autotracker";
  public const string STOP_PREVIOUS_TIMER = "STOP_PREVIOUS_TIMER";
  public const string STOP_THE_BREAK_EVENT = "Break > Stop";
  public const string STOP_THE_BREAK_FEATURE = "Stop The Break";
  public const string STOP_THE_TRACKER_EVENT = "Time Tracker > Stop";
  public const string STOP_THE_TRACKER_FEATURE = "Stop The Tracker";
  public const string STOP_TIMER = "stopTimer";
  public const string STOPPED = "STOPPED";
  public const int SUBDOMAIN_NAME_MAX_CHARS = 30;

  // App preferences numeric fields valid values
  public const int POMODORO_SESSION_LENGTH_MIN = 1;
  public const int POMODORO_BREAK_LENGTH_MIN = 1;
  public const int IDLE_MINIMUM_MIN = 1;
  public const int REMINDERS_INTERVAL_MIN = 1;
  /// <summary>
  /// With the minimums above, each listed preference ranges from 1 to 9999. The defaults of 25 and
  /// 5 for pomodoro, 5 for idle and 10 for reminders all fall inside that range.
  /// </summary>
  public const int PREFERENCE_NUMBER_BOX_MAX = 9999;

  public const string TAG = "tag";
  public const string TASK = "task";
  public const string TEAM_MANAGER_ROLE = "TEAM_MANAGER";
  public const string TIME_ENTRY_MODULE = "Time Entry";
  public const string TIME_OFF = "TIME_OFF";
  public const string TIME_TRACKER_MODULE = "Time Tracker";
  public const string TIMELINE_HOVER_EVENT = "Timeline > Hover";
  public const string TIMELINE_HOVER_FEATURE = "Timeline Hover";
  public const string TIMELINE_SELECT_EVENT = "Timeline > Select";
  public const string TIMELINE_SELECT_FEATURE = "Timeline Select";
  public const string TRACE_LOGS_CONFIG_KEY = "traceLogs";
  /// <summary>
  /// This value ends in an underscore and has no extension, so it is a name prefix and not a
  /// complete file name.
  /// </summary>
  public const string LOG_FILE_NAME = "logs_";
  public const string TRACKER = "/tracker";
  public const string TRIAL_PLAN = "TRIAL";
  public const string VISIBLE_STATUS = "VISIBLE";
  /// <summary>
  /// In .NET custom formats, T and an uppercase Z are not specifiers and are copied literally. The
  /// Z is therefore always written as-is, whatever the value's offset, and marks UTC correctly only
  /// when the value formatted is already UTC.
  /// </summary>
  public const string WEB_DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";
  public const string WEB_USER_SETTINGS = "/user/settings";
  public const string WINDOWS_PLATFORM_FEEDBACK_LOCALIZATION_KEY = "feedback.platform.desktop.windows.app";

  public const string ADMINS_PERMISSION = "ADMINS";
  public const string ADMINS_AND_PMS_PERMISSION = "ADMINS_AND_PROJECT_MANAGERS";
  public const string EVERYONE_PERMISSION = "EVERYONE";

  /// <summary>
  /// Represents the default token duration in minutes. Value - 60
  /// </summary>
  public const int TOKEN_DEFAULT_DURATION_MINUTES = 60;

  /// <summary>
  /// After passing this offset new token should be obtained
  /// </summary>
  public const int NEXT_REFRESH_TOKEN_MINUTES_OFFSET = 10;
  
  /// <summary>
  /// The two tags differ only in their suffix, so a notification carrying one can be told apart
  /// from one carrying the other.
  /// </summary>
  public const string POMODORO_NOTIFICATION_TAG = "renranix_pomodoro";
  public const string REMINDERS_NOTIFICATION_TAG = "renranix_reminders";

  /// <summary>
  /// First letter before time zone is not uppercase
  /// </summary>
  public const string LOG_MESSAGE_DATE_FORMAT = "dd.MM.yyyy HH:mm:ss.fff z";
  public const string STOP_TIMER_SHUTDOWN_MESSAGE = "Stopping the timer and syncing your data. Please wait...";

  /// <summary>
  /// There are eighteen groups of five hex colors, 90 in all, which matches the initial capacity,
  /// so building the list never regrows it. Within each group the shades run from darker to
  /// lighter.
  /// </summary>
  public static readonly List<string> ATTimelineColors = new(90)
  {
    "#C62828",
    "#D32F2F",
    "#F44336",
    "#E57373",
    "#EF9A9A",

    "#AD1457",
    "#C2185B",
    "#E91E63",
    "#F06292",
    "#F48FB1",

    "#6A1B9A",
    "#7B1FA2",
    "#9C27B0",
    "#BA68C8",
    "#CE93D8",

    "#4527A0",
    "#512DA8",
    "#673AB7",
    "#9575CD",
    "#B39DDB",

    "#283593",
    "#303F9F",
    "#3F51B5",
    "#7986CB",
    "#9FA8DA",

    "#1565C0",
    "#1976D2",
    "#2196F3",
    "#64B5F6",
    "#90CAF9",

    "#0277BD",
    "#0288D1",
    "#03A9F4",
    "#4FC3F7",
    "#81D4FA",

    "#00838F",
    "#0097A7",
    "#00BCD4",
    "#4DD0E1",
    "#80DEEA",

    "#00695C",
    "#00796B",
    "#009688",
    "#4DB6AC",
    "#80CBC4",

    "#2E7D32",
    "#388E3C",
    "#4CAF50",
    "#81C784",
    "#A5D6A7",

    "#558B2F",
    "#689F38",
    "#8BC34A",
    "#AED581",
    "#C5E1A5",

    "#9E9D24",
    "#AFB42B",
    "#CDDC39",
    "#DCE775",
    "#E6EE9C",

    "#F9A825",
    "#FBC02D",
    "#FFEB3B",
    "#FFF176",
    "#FFF59D",

    "#FF8F00",
    "#FFA000",
    "#FFC107",
    "#FFD54F",
    "#FFE082",

    "#EF6C00",
    "#F57C00",
    "#FF9800",
    "#FFB74D",
    "#FFCC80",

    "#D84315",
    "#E64A19",
    "#FF5722",
    "#FF8A65",
    "#FFAB91",

    "#4E342E",
    "#5D4037",
    "#795548",
    "#A1887F",
    "#BCAAA4",

    "#263238",
    "#455A64",
    "#607D8B",
    "#90A4AE",
    "#B0BEC5"
  };

  /// <summary>
  /// Nine hex colors; the capacity passed to the constructor equals the count.
  /// </summary>
  public static readonly List<string> DarkProjectColors = new(9) {
    "#EC407A",
    "#BA68C8",
    "#7986CB",
    "#1E88E5",
    "#29B6F6",
    "#26A69A",
    "#7CB342",
    "#FF7043",
    "#A1887F"
  };

  /// <summary>
  /// Maps each of the five listed Language values to its two-letter ISO 639-1 code. Reading a
  /// Language value that is not among these keys through the indexer throws KeyNotFoundException.
  /// </summary>
  public static readonly Dictionary<Language, string> LanguageTwoLetterNameDictionary = new()
  {
    { Language.ENG, "en" },
    { Language.FRA, "fr" },
    { Language.GER, "de" },
    { Language.POR, "pt" },
    { Language.ESP, "es" },
  };

  /// <summary>
  /// Like DarkProjectColors, this list holds nine entries and its capacity equals the count.
  /// </summary>
  public static readonly List<string> LightProjectColors = new(9) {
    "#E91E63",
    "#AB47BC",
    "#5C6BC0",
    "#1976D2",
    "#039BE5",
    "#009688",
    "#689F38",
    "#FF5722",
    "#8D6E63"
  };

  /// <summary>
  /// These are sixteen patterns: three field orders (month-day-year, day-month-year and
  /// year-month-day) plus year-day-month, each written with the four separators slash, dash, space
  /// and dot. Uppercase DD and YYYY are not .NET custom date specifiers, so passing one of these
  /// strings directly to DateTime formatting would print those letters literally.
  /// </summary>
  public static readonly List<string> DateFormats = new(16)
  {
    "MM/DD/YYYY",
    "MM-DD-YYYY",
    "MM DD YYYY",
    "MM.DD.YYYY",
    "DD/MM/YYYY",
    "DD-MM-YYYY",
    "DD MM YYYY",
    "DD.MM.YYYY",
    "YYYY/MM/DD",
    "YYYY-MM-DD",
    "YYYY MM DD",
    "YYYY.MM.DD",
    "YYYY/DD/MM",
    "YYYY-DD-MM",
    "YYYY DD MM",
    "YYYY.DD.MM"
  };
}
