/*
 * Holds string constants that name application windows, modals and the controls inside them,
 * grouped by screen under heading comments. It has no methods, no state and no dependencies, and
 * other code reads the fields directly. Most values are plain strings. Some contain a {0}
 * placeholder and work as composite-format templates, so they must go through string.Format with
 * an argument before use. Every field is a C# const, so the compiler copies each value into every
 * assembly that references it, and a changed value reaches a caller only after that caller is
 * rebuilt.
 */
namespace Garlelio.Shared.Helpers;

/// <summary>
/// Flat string constants only - no logic, no dependencies.
/// </summary>
public static class AutomationIds
{
    /// <summary>
    /// Title bar ids. A value here can change without touching its C# name, so references by name
    /// keep compiling while the string they receive changes after a rebuild.
    /// </summary>
    public const string TITLE_BAR_TITLE_LABEL_ID = "TITLE_BAR_TITLE_ID";
    public const string TITLE_BAR_MINIMIZE_BUTTON_ID = "TITLE_BAR_MINIMIZE_BUTTON_ID";
    public const string TITLE_BAR_MAXIMIZE_BUTTON_ID = "TITLE_BAR_MAXIMIZE_BUTTON_ID";
    public const string TITLE_BAR_CLOSE_BUTTON_ID = "TITLE_BAR_CLOSE_BUTTON_ID";

    /// <summary>
    /// Timer control buttons: start, break and stop each get their own value, so the three can be
    /// told apart by id alone.
    /// </summary>
    public const string START_TIMER_BUTTON_ID = "START_TIMER_BUTTON_ID";
    public const string START_BREAK_BUTTON_ID = "START_BREAK_BUTTON_ID";
    public const string STOP_TIMER_BUTTON_ID = "STOP_TIMER_BUTTON_ID";
    /// <summary>
    /// Manual entry gets its own button id, separate from the timer start button above, even though
    /// both begin a new entry from the same area.
    /// </summary>
    public const string ADD_MANUAL_ENTRY_BUTTON_ID = "ADD_MANUAL_ENTRY_BUTTON_ID";

    /// <summary>
    /// The discard and mini-timer buttons share no prefix with the timer buttons above. A search by
    /// a prefix such as START_ or TIMER_ would therefore not find them.
    /// </summary>
    public const string DISCARD_ENTRY_BUTTON_ID = "DISCARD_ENTRY_BUTTON_ID";
    public const string MINI_TIMER_BUTTON_ID = "MINI_TIMER_BUTTON_ID";

    /// <summary>
    /// One switch id per mode; each value embeds the mode word it switches to (MANUAL, TIMER,
    /// BREAK).
    /// </summary>
    public const string SWITCH_TO_MANUAL_BUTTON_ID = "SWITCH_TO_MANUAL_BUTTON_ID";
    public const string SWITCH_TO_TIMER_BUTTON_ID = "SWITCH_TO_TIMER_BUTTON_ID";
    public const string SWITCH_TO_BREAK_BUTTON_ID = "SWITCH_TO_BREAK_BUTTON_ID";

    /// <summary>
    /// Label ids for the two modes' time displays. Their values differ in the mode prefix as well
    /// as in the DURATION versus TIME wording.
    /// </summary>
    public const string MANUAL_MODE_DURATION_LABEL_ID = "MANUAL_MODE_DURATION_LABEL_ID";
    public const string TIMER_MODE_TIME_LABEL_ID = "TIMER_MODE_TIME_LABEL_ID";

    /// <summary>
    /// These two entry points have ids outside the auto tracker group further down. That group's
    /// values all begin with AT_, and neither of these does.
    /// </summary>
    public const string OPEN_AUTO_TRACKER_BUTTON_ID = "OPEN_AUTO_TRACKER_BUTTON_ID";
    public const string SCREENSHOTS_BUTTON_ID = "SCREENSHOTS_BUTTON_ID";

    // Entry Details
    public const string ENTRY_DETAILS_LABEL_ID = "ENTRY_DETAILS_LABEL_ID";
    /// <summary>
    /// Entry details ids begin with ENTRY_, unlike the DETAILS_ group below. The prefix keeps the
    /// two screens' description controls distinct: ENTRY_DESCRIPTION_COMBO_BOX_ID and
    /// DETAILS_DESCRIPTION_COMBO_BOX_ID have different values.
    /// </summary>
    public const string ENTRY_BILLABILITY_IMAGE_ID = "ENTRY_BILLABILITY_IMAGE_ID";
    public const string ENTRY_TAGS_IMAGE_ID = "ENTRY_TAGS_IMAGE_ID";
    public const string ENTRY_PROJECT_TASK_CLIENT_LABEL_ID = "ENTRY_PROJECT_TASK_CLIENT_LABEL_ID";
    /// <summary>
    /// The combo box and its text box get separate ids. Their values differ only by the trailing
    /// TEXT_BOX part, a pairing repeated for every combo box in this class that has a text box id.
    /// </summary>
    public const string ENTRY_DESCRIPTION_COMBO_BOX_ID = "ENTRY_DESCRIPTION_COMBO_BOX_ID";
    public const string ENTRY_DESCRIPTION_COMBO_BOX_TEXT_BOX_ID = "ENTRY_DESCRIPTION_COMBO_BOX_TEXT_BOX_ID";
    public const string ENTRY_DESCRIPTION_WATERMARK_LABEL_ID = "ENTRY_DESCRIPTION_WATERMARK_LABEL_ID";

    /// <summary>
    /// A standalone id with no group heading; its value carries no screen prefix.
    /// </summary>
    public const string LOAD_MORE_BUTTON_ID = "LOAD_MORE_BUTTON_ID";

    // Three dot menu items
    public const string THREE_DOTS_MENU_ID = "THREE_DOTS_MENU_ID";
    /// <summary>
    /// Three-dots menu item ids. The menu itself has THREE_DOTS_MENU_ID, and each item below it has
    /// its own value.
    /// </summary>
    public const string PREFERENCES_MENU_ITEM_ID = "PREFERENCES_MENU_ITEM_ID";
    public const string REFRESH_MENU_ITEM_ID = "REFRESH_MENU_ITEM_ID";
    public const string LOGOUT_MENU_ITEM_ID = "LOGOUT_MENU_ITEM_ID";


    // Banners
    public const string NO_INTERNET_BANNER_ID = "NO_INTERNET_BANNER_ID";
    /// <summary>
    /// Banner ids each end in BANNER_ID, so that suffix separates them from button and label ids
    /// with similar words.
    /// </summary>
    public const string SCREENSHOTS_ENABLED_BANNER_ID = "SCREENSHOTS_ENABLED_BANNER_ID";
    public const string NEW_APP_VERSION_BANNER_ID = "NEW_APP_VERSION_BANNER_ID";
    public const string VERIFY_EMAIL_BANNER_ID = "VERIFY_EMAIL_BANNER_ID";
    public const string VERIFICATION_EMAIL_SENT_BANNER_ID = "VERIFICATION_EMAIL_SENT_BANNER_ID";
    public const string TWO_FACTOR_AUTH_BANNER_ID = "TWO_FACTOR_AUTH_BANNER_ID";
    public const string APP_ERROR_BANNER_ID = "APP_ERROR_BANNER_ID";
    /// <summary>
    /// The value begins with SENDING_, not AT_, so a filter on the AT_ prefix used by the auto
    /// tracker group does not pick up this banner.
    /// </summary>
    public const string SENDING_AT_ENTRIES_TO_SERVER_BANNER_ID = "SENDING_AT_ENTRIES_TO_SERVER_BANNER_ID";
    public const string TIMEZONE_MISMATCH_BANNER_ID = "TIMEZONE_MISMATCH_BANNER_ID";

    // Auto Tracker Window
    public const string AT_START_RECORDING_BUTTON_ID = "AT_START_RECORDING_BUTTON_ID";
    /// <summary>
    /// Auto tracker window ids use the AT_ prefix. The AT_SETTINGS_ group further down also starts
    /// with AT_, so a plain prefix match on "AT_" returns both groups.
    /// </summary>
    public const string AT_STOP_RECORDING_BUTTON_ID = "AT_STOP_RECORDING_BUTTON_ID";
    public const string AT_MAIN_GRID_ID = "AT_MAIN_GRID_ID";
    public const string AT_GROUP_TABLE_EXPAND_BUTTON_ID = "AT_GROUP_TABLE_EXPAND_BUTTON_ID";
    /// <summary>
    /// Main grid and grouping grid are distinct ids. The expand button above sits beside them and
    /// targets the group table.
    /// </summary>
    public const string AT_GROUPING_GRID_ID = "AT_GROUPING_GRID_ID";
    public const string AT_STARTED_LABEL_ID = "AT_STARTED_LABEL_ID";
    public const string AT_FINISHED_LABEL_ID = "AT_FINISHED_LABEL_ID";
    public const string AT_DURATION_LABEL_ID = "AT_DURATION_LABEL_ID";
    /// <summary>
    /// Date navigation controls are all listed together here: today, next day, previous day and the
    /// date picker further down.
    /// </summary>
    public const string AT_TODAY_BUTTON_ID = "AT_TODAY_BUTTON_ID";
    public const string AT_SEARCH_COMBO_BOX_ID = "AT_SEARCH_COMBO_BOX_ID";
    /// <summary>
    /// Text box id paired with AT_SEARCH_COMBO_BOX_ID; following the pairing rule above, the values
    /// differ only by TEXT_BOX.
    /// </summary>
    public const string AT_SEARCH_COMBO_BOX_TEXT_BOX_ID = "AT_SEARCH_COMBO_BOX_TEXT_BOX_ID";
    public const string AT_ADD_SELECTED_BUTTON_ID = "AT_ADD_SELECTED_BUTTON_ID";
    public const string AT_MERGE_SELECTED_BUTTON_ID = "AT_MERGE_SELECTED_BUTTON_ID";
    public const string AT_DELETE_SELECTED_BUTTON_ID = "AT_DELETE_SELECTED_BUTTON_ID";
    public const string AT_OPEN_SETTINGS_BUTTON_ID = "AT_OPEN_SETTINGS_BUTTON_ID";
    public const string AT_NEXT_DAY_BUTTON_ID = "AT_NEXT_DAY_BUTTON_ID";
    public const string AT_PREVIOUS_DAY_BUTTON_ID = "AT_PREVIOUS_DAY_BUTTON_ID";
    public const string AT_DATE_PICKER_ID = "AT_DATE_PICKER_ID";
    /// <summary>
    /// Two selection summary labels: one for the count of selected entries, one for their total
    /// time.
    /// </summary>
    public const string AT_NUMBER_OF_SELECTED_ENTRIES_LABEL_ID = "AT_NUMBER_OF_SELECTED_ENTRIES_LABEL_ID";
    public const string AT_TOTAL_SELECTED_TIME_LABEL_ID = "AT_TOTAL_SELECTED_TIME_LABEL_ID";

    // Details
    public const string DETAILS_TITLE_LABEL_ID = "DETAILS_TITLE_LABEL_ID";
    /// <summary>
    /// Details screen ids share the DETAILS_ prefix; the window itself has its own
    /// DETAILS_WINDOW_ID in the Windows group.
    /// </summary>
    public const string DETAILS_SUBTITLE_LABEL_ID = "DETAILS_SUBTITLE_LABEL_ID";
    public const string DETAILS_PADLOCK_IMAGE_ID = "DETAILS_PADLOCK_IMAGE_ID";
    /// <summary>
    /// A text box id whose name ties it to bulk adding from the auto tracker, listed under Details
    /// rather than the AT_ group.
    /// </summary>
    public const string DETAILS_TOTAL_DURATION_FOR_AT_BULK_ADD_TEXTBOX_ID = "DETAILS_TOTAL_DURATION_FOR_AT_BULK_ADD_TEXTBOX_ID";
    public const string DETAILS_PROJECTS_COMBO_BOX_ID = "DETAILS_PROJECTS_COMBO_BOX_ID";
    /// <summary>
    /// Projects combo box text box; pairs with DETAILS_PROJECTS_COMBO_BOX_ID just above.
    /// </summary>
    public const string DETAILS_PROJECTS_COMBO_BOX_TEXT_BOX_ID = "DETAILS_PROJECTS_COMBO_BOX_TEXT_BOX_ID";
    public const string DETAILS_TASKS_COMBO_BOX_ID = "DETAILS_TASKS_COMBO_BOX_ID";
    /// <summary>
    /// Tasks combo box text box; pairs with DETAILS_TASKS_COMBO_BOX_ID just above.
    /// </summary>
    public const string DETAILS_TASKS_COMBO_BOX_TEXT_BOX_ID = "DETAILS_TASKS_COMBO_BOX_TEXT_BOX_ID";
    public const string DETAILS_TAGS_COMBO_BOX_ID = "DETAILS_TAGS_COMBO_BOX_ID";
    /// <summary>
    /// Tags combo box text box; pairs with DETAILS_TAGS_COMBO_BOX_ID. The tag templates that follow
    /// identify individual tags, not the combo box.
    /// </summary>
    public const string DETAILS_TAGS_COMBO_BOX_TEXT_BOX_ID = "DETAILS_TAGS_COMBO_BOX_TEXT_BOX_ID";
    // Format with index: string.Format(DETAILS_TAGS_TAG_CONTROL_NAME_LABEL_ID, 0)
    public const string DETAILS_TAGS_TAG_CONTROL_NAME_LABEL_ID = "DETAILS_TAGS_TAG_CONTROL_NAME_LABEL_{0}";
    /// <summary>
    /// Template paired with the name label template above and filled with the same index. Index 2
    /// gives DETAILS_TAGS_TAG_CONTROL_NAME_LABEL_2 and DETAILS_TAGS_TAG_CONTROL_DELETE_BUTTON_2.
    /// Used without string.Format, the value keeps the literal {0}. string.Format turns a null
    /// argument into empty text, which gives a value ending in an underscore.
    /// </summary>
    public const string DETAILS_TAGS_TAG_CONTROL_DELETE_BUTTON_ID = "DETAILS_TAGS_TAG_CONTROL_DELETE_BUTTON_{0}";
    /// <summary>
    /// Description combo box on the details screen. It is distinct from
    /// ENTRY_DESCRIPTION_COMBO_BOX_ID only through the DETAILS_ prefix.
    /// </summary>
    public const string DETAILS_DESCRIPTION_COMBO_BOX_ID = "DETAILS_DESCRIPTION_COMBO_BOX_ID";
    public const string DETAILS_DESCRIPTION_COMBO_BOX_TEXT_BOX_ID = "DETAILS_DESCRIPTION_COMBO_BOX_TEXT_BOX_ID";
    /// <summary>
    /// Start, end and total time each get their own text box id, so each field can be read or set
    /// separately.
    /// </summary>
    public const string DETAILS_START_TIME_TEXT_BOX_ID = "DETAILS_START_TIME_TEXT_BOX_ID";
    public const string DETAILS_END_TIME_TEXT_BOX_ID = "DETAILS_END_TIME_TEXT_BOX_ID";
    public const string DETAILS_TOTAL_TIME_TEXT_BOX_ID = "DETAILS_TOTAL_TIME_TEXT_BOX_ID";
    public const string DETAILS_DATE_PICKER_ID = "DETAILS_DATE_PICKER_ID";
    public const string DETAILS_TAGS_WRAP_PANEL_ID = "DETAILS_TAGS_WRAP_PANEL_ID";
    /// <summary>
    /// Panel ids group several controls. DETAILS_TAGS_WRAP_PANEL_ID and this one name containers
    /// rather than single inputs.
    /// </summary>
    public const string DETAILS_START_END_DURATION_PANEL_ID = "DETAILS_START_END_DURATION_PANEL_ID";
    /// <summary>
    /// One add button each for project, task and tag. The matching create modals have their own ids
    /// in the Modals group.
    /// </summary>
    public const string DETAILS_ADD_PROJECT_BUTTON_ID = "DETAILS_ADD_PROJECT_BUTTON_ID";
    public const string DETAILS_ADD_TASK_BUTTON_ID = "DETAILS_ADD_TASK_BUTTON_ID";
    public const string DETAILS_ADD_TAG_BUTTON_ID = "DETAILS_ADD_TAG_BUTTON_ID";
    public const string DETAILS_BILABLE_TOGGLE_ID = "DETAILS_BILABLE_TOGGLE_ID";
    /// <summary>
    /// Delete and discard share one button id, and save and cancel follow with their own.
    /// </summary>
    public const string DETAILS_DELETE_DISCARD_BUTTON_ID = "DETAILS_DELETE_DISCARD_BUTTON_ID";
    public const string DETAILS_SAVE_BUTTON_ID = "DETAILS_SAVE_BUTTON_ID";
    public const string DETAILS_CANCEL_BUTTON_ID = "DETAILS_CANCEL_BUTTON_ID";

    // Login Window
    public const string LOGIN_BUTTON_ID = "LOGIN_BUTTON_ID";
    /// <summary>
    /// Login window ids. The window itself is LOGIN_WINDOW_ID in the Windows group.
    /// </summary>
    public const string LOGIN_CREATE_ACCOUNT_LABEL_ID = "LOGIN_CREATE_ACCOUNT_LABEL_ID";
    public const string LOGIN_CUSTOM_DOMAIN_BUTTON_ID = "Custom domain login";
    public const string LOGIN_SUBDOMAIN_BUTTON_ID = "LOGIN_SUBDOMAIN_BUTTON_ID";

    // Subdomain Login Window
    public const string SUBDOMAIN_URL_TEXT_BOX = "SUBDOMAIN_URL_TEXT_BOX";
    /// <summary>
    /// Subdomain login ids. The URL text box constant just above has no _ID suffix, unlike the
    /// buttons and labels here.
    /// </summary>
    public const string SUBDOMAIN_BACK_TO_MAIN_SCREEN_BUTTON_ID = "SUBDOMAIN_BACK_TO_MAIN_SCREEN_BUTTON_ID";
    public const string SUBDOMAIN_SUBMIT_BUTTON_ID = "SUBDOMAIN_SUBMIT_BUTTON_ID";
    /// <summary>
    /// Two separate error label ids, so each validation message can be located on its own.
    /// </summary>
    public const string SUBDOMAIN_SPECIAL_CHARS_ERROR_LABEL_ID = "SUBDOMAIN_SPECIAL_CHARS_ERROR_LABEL_ID";
    public const string SUBDOMAIN_NAME_TOO_LONG_ERROR_LABEL_ID = "SUBDOMAIN_NAME_TOO_LONG_ERROR_LABEL_ID";

    // Custom Domain Login Window
    public const string CUSTOM_DOMAIN_URL_TEXT_BOX = "CUSTOM_DOMAIN_URL_TEXT_BOX";
    /// <summary>
    /// Custom domain login ids mirror the subdomain group with a CUSTOM_DOMAIN_ prefix: a URL text
    /// box, a back button and a submit button.
    /// </summary>
    public const string CUSTOM_DOMAIN_BACK_TO_MAIN_SCREEN_BUTTON_ID = "CUSTOM_DOMAIN_BACK_TO_MAIN_SCREEN_BUTTON_ID";
    public const string CUSTOM_DOMAIN_SUBMIT_BUTTON_ID = "CUSTOM_DOMAIN_SUBMIT_BUTTON_ID";

    // AT Settings Window
    public const string AT_SETTINGS_HIDE_ADDED_ITEMS_TOGGLE = "AT_SETTINGS_HIDE_ADDED_ITEMS_CHECK_BOX";
    public const string AT_SETTINGS_SHOW_URL_TOGGLE = "AT_SETTINGS_SHOW_URL_CHECK_BOX";
    /// <summary>
    /// Auto tracker settings ids carry no _ID suffix. Their AT_SETTINGS_ prefix still matches any
    /// filter on AT_.
    /// </summary>
    public const string AT_SETTINGS_MIN_TRACKING_TIME_TEXT_BOX = "AT_SETTINGS_MIN_TRACKING_TIME_TEXT_BOX";
    public const string AT_SETTINGS_ERROR_LABEL = "AT_SETTINGS_ERROR_LABEL";
    /// <summary>
    /// The cancel and save button ids here are separate from the general OK_MODAL_BUTTON_ID and
    /// CANCEL_MODAL_BUTTON_ID in the Modals group.
    /// </summary>
    public const string AT_SETTINGS_CANCEL_BUTTON = "AT_SETTINGS_CANCEL_BUTTON";
    public const string AT_SETTINGS_SAVE_BUTTON = "AT_SETTINGS_SAVE_BUTTON";

    // Preferences Window
    public const string PREFS_TAB_CONTROL_ID = "PREFS_TAB_CONTROL_ID";
    /// <summary>
    /// One id per preferences tab item, under PREFS_TAB_CONTROL_ID. The four tabs are general, time
    /// tracking, auto tracker and account.
    /// </summary>
    public const string PREFS_TAB_ITEM_GENERAL_ID = "PREFS_TAB_ITEM_GENERAL_ID";
    public const string PREFS_TAB_ITEM_TIMETRACKING_ID = "PREFS_TAB_ITEM_TIMETRACKING_ID";
    public const string PREFS_TAB_ITEM_AUTOTRACKER_ID = "PREFS_TAB_ITEM_AUTOTRACKER_ID";
    public const string PREFS_TAB_ITEM_ACCOUNT_ID = "PREFS_TAB_ITEM_ACCOUNT_ID";
    /// <summary>
    /// The two shortcut toggles have separate ids. CREATE_SHORTCUT_MODAL_ID in the Modals group
    /// names the related modal.
    /// </summary>
    public const string PREFS_SHOW_HIDE_APP_SHORTCUT_TOGGLE_ID = "PREFS_SHOW_HIDE_APP_SHORTCUT_TOGGLE_ID";
    public const string PREFS_START_STOP_TIMER_SHORTCUT_TOGGLE_ID = "PREFS_START_STOP_TIMER_SHORTCUT_TOGGLE_ID";
    public const string PREFS_ALWAYS_ON_TOP_TOGGLE_ID = "PREFS_ALWAYS_ON_TOP_TOGGLE_ID";
    public const string PREFS_START_AUTOMATICALLY_TOGGLE_ID = "PREFS_START_AUTOMATICALLY_TOGGLE_ID";
    public const string PREFS_FORCE_OFFLINE_TOGGLE_ID = "PREFS_FORCE_OFFLINE_TOGGLE_ID";
    public const string PREFS_THEME_COMBO_BOX_ID = "PREFS_THEME_COMBO_BOX_ID";
    public const string PREFS_LANGUAGE_COMBO_BOX_ID = "PREFS_LANGUAGE_COMBO_BOX_ID";
    /// <summary>
    /// Timer behaviour toggles: start on app start, and stop on screen lock, sleep or shutdown,
    /// each as its own id.
    /// </summary>
    public const string PREFS_START_TIMER_WHEN_APP_STARTS_TOGGLE_ID = "PREFS_START_TIMER_WHEN_APP_STARTS_TOGGLE_ID";
    public const string PREFS_STOP_TIMER_IF_SCREEN_LOCKS_TOGGLE_ID = "PREFS_STOP_TIMER_IF_SCREEN_LOCKS_TOGGLE_ID";
    public const string PREFS_STOP_TIMER_IF_PC_SLEEP_TOGGLE_ID = "PREFS_STOP_TIMER_IF_PC_SLEEP_TOGGLE_ID";
    public const string PREFS_STOP_TIMER_IF_PC_SHUTSDOWN_TOGGLE_ID = "PREFS_STOP_TIMER_IF_PC_SHUTSDOWN_TOGGLE_ID";
    public const string PREFS_REMIND_ME_TO_TRACK_TIME_TOGGLE_ID = "PREFS_REMIND_ME_TO_TRACK_TIME_TOGGLE_ID";
    /// <summary>
    /// A number box id next to the reminder toggle above; the name suffix NUMBER_BOX marks a
    /// different control kind from the toggles.
    /// </summary>
    public const string PREFS_REMIND_ME_EVERY_NUMBER_BOX_ID = "PREFS_REMIND_ME_EVERY_NUMBER_BOX_ID";
    public const string PREFS_USE_DEFAULT_PROJECT_TOGGLE_ID = "PREFS_USE_DEFAULT_PROJECT_TOGGLE_ID";
    /// <summary>
    /// Default project ids: a toggle, a radio button for a specific project, and a combo box for
    /// choosing it.
    /// </summary>
    public const string PREFS_DEFAULT_PROJECT_SPECIFIC_PROJECT_RADIO_ID = "PREFS_DEFAULT_PROJECT_SPECIFIC_PROJECT_RADIO_ID";
    public const string PREFS_DEFAULT_PROJECT_COMBO_BOX_ID = "PREFS_DEFAULT_PROJECT_COMBO_BOX_ID";
    public const string PREFS_POMODORO_TIMER_TOGGLE_ID = "PREFS_POMODORO_TIMER_TOGGLE_ID";
    public const string PREFS_IDLE_DETECTION_TOGGLE_ID = "PREFS_IDLE_DETECTION_TOGGLE_ID";
    /// <summary>
    /// Auto tracker preference ids use PREFS_AT_. They cover settings named like those in the
    /// AT_SETTINGS_ group, for example hide-added and URL toggles, yet keep values distinct because
    /// of the different prefixes.
    /// </summary>
    public const string PREFS_AT_MIN_SECONDS_NUMBER_BOX_ID = "PREFS_AT_MIN_SECONDS_NUMBER_BOX_ID";
    public const string PREFS_AT_TRACK_URL_TOGGLE_ID = "PREFS_AT_TRACK_URL_TOGGLE_ID";
    public const string PREFS_AT_HIDE_ADDED_TOGGLE_ID = "PREFS_AT_HIDE_ADDED_TOGGLE_ID";
    public const string PREFS_AT_GROUP_BY_APP_NAME_TOGGLE_ID = "PREFS_AT_GROUP_BY_APP_NAME_TOGGLE_ID";
    public const string PREFS_AT_AUTO_START_TOGGLE_ID = "PREFS_AT_AUTO_START_TOGGLE_ID";
    /// <summary>
    /// A second logout id, separate from LOGOUT_MENU_ITEM_ID in the three-dots menu. The two values
    /// differ, so each logout control is found by its own id.
    /// </summary>
    public const string PREFS_LOGOUT_BUTTON_ID = "PREFS_LOGOUT_BUTTON_ID";
    /// <summary>
    /// Account tab ids share the PREFS_ACCOUNT_ prefix. Time zone, date format, 24-hour and
    /// day-start settings each have one control id.
    /// </summary>
    public const string PREFS_ACCOUNT_AUTO_TIME_ZONE_TOGGLE_ID = "PREFS_ACCOUNT_AUTO_TIME_ZONE_TOGGLE_ID";
    public const string PREFS_ACCOUNT_TIME_ZONE_COMBO_BOX_ID = "PREFS_ACCOUNT_TIME_ZONE_COMBO_BOX_ID";
    public const string PREFS_ACCOUNT_DATE_FORMAT_COMBO_BOX_ID = "PREFS_ACCOUNT_DATE_FORMAT_COMBO_BOX_ID";
    public const string PREFS_ACCOUNT_USE_24_HOUR_TOGGLE_ID = "PREFS_ACCOUNT_USE_24_HOUR_TOGGLE_ID";
    public const string PREFS_ACCOUNT_DAY_START_NUMBER_BOX_ID = "PREFS_ACCOUNT_DAY_START_NUMBER_BOX_ID";

    // Time entry container control
    // Format with index: string.Format(TIME_ENTRY_CONTAINER_CONTROL_MAIN_BORDER_ID, 0)
    public const string TIME_ENTRY_CONTAINER_CONTROL_MAIN_BORDER_ID = "TIME_ENTRY_COINTAINER_CONTROL_MAIN_BORDER_{0}";
    /// <summary>
    /// All container templates share one {0}. Formatting each with the same index gives the id set
    /// for one entry: index 4 yields values ending in MAIN_BORDER_4, APPROVED_LABEL_4 and
    /// TOTAL_TIME_LABEL_4.
    /// </summary>
    public const string TIME_ENTRY_CONTAINER_CONTROL_APPROVED_LABEL_ID = "TIME_ENTRY_COINTAINER_CONTROL_APPROVED_LABEL_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_NOT_SYNC_LABEL_ID = "TIME_ENTRY_COINTAINER_CONTROL_NOT_SYNC_LABEL_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_DESCRIPTION_LABEL_ID = "TIME_ENTRY_COINTAINER_CONTROL_DESCRIPTION_LABEL_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_PADLOCK_IMAGE_ID = "TIME_ENTRY_COINTAINER_CONTROL_PADLOCK_IMAGE_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_TOTAL_TIME_LABEL_ID = "TIME_ENTRY_COINTAINER_CONTROL_TOTAL_TIME_LABEL_{0}";
    /// <summary>
    /// The continue button template is per entry. The context-menu continue item further down has a
    /// single fixed value with no placeholder.
    /// </summary>
    public const string TIME_ENTRY_CONTAINER_CONTROL_CONTINUE_BUTTON_ID = "TIME_ENTRY_COINTAINER_CONTROL_CONTINUE_BUTTON_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_DETAILS_LABEL_ID = "TIME_ENTRY_COINTAINER_CONTROL_DETAILS_LABEL_ID_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_START_TIME_LABEL_ID = "TIME_ENTRY_COINTAINER_CONTROL_START_TIME_LABEL_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_END_TIME_LABEL_ID = "TIME_ENTRY_COINTAINER_CONTROL_END_TIME_LABEL_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_BILLABLE_IMAGE_ID = "TIME_ENTRY_COINTAINER_CONTROL_BILLABLE_IMAGE_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_TIME_OFF_IMAGE_ID = "TIME_ENTRY_CONTAINER_CONTROL_TIME_OFF_IMAGE_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_TAGS_IMAGE_ID = "TIME_ENTRY_COINTAINER_CONTROL_TAGS_IMAGE_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_BREAK_IMAGE_ID = "TIME_ENTRY_COINTAINER_CONTROL_BREAK_IMAGE_{0}";
    /// <summary>
    /// Group expand button and entry count label templates take the same index as the rest, so a
    /// grouped entry's count label ends in the same number as its border.
    /// </summary>
    public const string TIME_ENTRY_CONTAINER_CONTROL_EXPAND_GROUP_ENTRIES_BUTTON_ID = "TIME_ENTRY_COINTAINER_CONTROL_EXPAND_GROUP_ENTRIES_BUTTON_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_GROUP_ENTRIES_COUNT_LABEL_ID = "TIME_ENTRY_COINTAINER_CONTROL_GROUP_ENTRIES_COUNT_LABEL_{0}";
    public const string TIME_ENTRY_CONTAINER_CONTROL_THREE_DOTS_MENU_BUTTON_ID = "TIME_ENTRY_COINTAINER_CONTROL_THREE_DOTS_MENU_BUTTON_{0}";
    /// <summary>
    /// Context-menu item ids have no placeholder. Each item keeps one value whichever entry opened
    /// the menu.
    /// </summary>
    public const string TIME_ENTRY_THREE_DOTS_CONTEXT_MENU_CONTINUE_ITEM_ID = "TIME_ENTRY_THREE_DOTS_CONTEXT_MENU_CONTINUE_ITEM_ID";
    public const string TIME_ENTRY_THREE_DOTS_CONTEXT_MENU_DUPLICATE_ITEM_ID = "TIME_ENTRY_THREE_DOTS_CONTEXT_MENU_DUPLICATE_ITEM_ID";
    public const string TIME_ENTRY_THREE_DOTS_CONTEXT_MENU_SPLIT_ITEM_ID = "TIME_ENTRY_THREE_DOTS_CONTEXT_MENU_SPLIT_ITEM_ID";
    public const string TIME_ENTRY_THREE_DOTS_CONTEXT_MENU_DELETE_ITEM_ID = "TIME_ENTRY_THREE_DOTS_CONTEXT_MENU_DELETE_ITEM_ID";
    /// <summary>
    /// The default context menu lists duplicate, split and delete but no continue item. Its values
    /// use DEFAULT_ where the group above uses THREE_DOTS_, so the two menus never share an id.
    /// </summary>
    public const string TIME_ENTRY_DEFAULT_CONTEXT_MENU_DUPLICATE_ITEM_ID = "TIME_ENTRY_DEFAULT_CONTEXT_MENU_DUPLICATE_ITEM_ID";
    public const string TIME_ENTRY_DEFAULT_CONTEXT_MENU_SPLIT_ITEM_ID = "TIME_ENTRY_DEFAULT_CONTEXT_MENU_SPLIT_ITEM_ID";
    public const string TIME_ENTRY_DEFAULT_CONTEXT_MENU_DELETE_ITEM_ID = "TIME_ENTRY_DEFAULT_CONTEXT_MENU_DELETE_ITEM_ID";

    // Create Client, Task, Tag Modals
    public const string CREATE_CLIENT_NAME_TEXT_BOX = "CREATE_CLIENT_NAME_TEXT_BOX";
    /// <summary>
    /// Name text box ids for the create client, task and tag modals; the modals themselves are
    /// identified in the Modals group.
    /// </summary>
    public const string CREATE_TASK_NAME_TEXT_BOX = "CREATE_TASK_NAME_TEXT_BOX";
    public const string CREATE_TAG_NAME_TEXT_BOX = "CREATE_TAG_NAME_TEXT_BOX";

    // Create Project Modal
    public const string CREATE_PROJECT_CREATE_CLIENT_BUTTON = "CREATE_PROJECT_CREATE_CLIENT_BUTTON";
    /// <summary>
    /// Clients combo box id, paired with its text box id on the next line by the usual TEXT_BOX
    /// suffix.
    /// </summary>
    public const string CREATE_PROJECT_CLIENTS_COMBO_BOX = "CREATE_PROJECT_CLIENTS_COMBO_BOX";
    public const string CREATE_PROJECT_CLIENTS_COMBO_BOX_TEXT_BOX = "CREATE_PROJECT_CLIENTS_COMBO_BOX_TEXT_BOX";
    public const string CREATE_PROJECT_NAME_TEXT_BOX = "CREATE_PROJECT_NAME_TEXT_BOX";
    public const string CREATE_PROJECT_PUBLIC_TOGGLE = "CREATE_PROJECT_PUBLIC_TOGGLE";
    public const string CREATE_PROJECT_BILLABLE_BY_DEFAULT_TOGGLE = "CREATE_PROJECT_BILLABLE_BY_DEFAULT_TOGGLE";
    public const string CREATE_PROJECT_COLORS_MENU = "CREATE_PROJECT_COLORS_MENU";
    /// <summary>
    /// Color picker popup ids: the popup, its apply button and its close button.
    /// </summary>
    public const string CREATE_PROJECT_COLOR_PICKER_POPUP = "CREATE_PROJECT_COLOR_PICKER_POPUP";
    public const string CREATE_PROJECT_COLOR_PICKER_POPUP_APPLY_BUTTON = "CREATE_PROJECT_COLOR_PICKER_POPUP_APPLY_BUTTON";
    public const string CREATE_PROJECT_COLOR_PICKER_POPUP_CLOSE_BUTTON = "CREATE_PROJECT_COLOR_PICKER_POPUP_CLOSE_BUTTON";
    public const string CREATE_PROJECT_COLORS_MENU_ITEM = "CREATE_PROJECT_COLORS_MENU_ITEM";
    /// <summary>
    /// Nine numbered color buttons are separate constants, not a {0} template. Code choosing one by
    /// number must refer to the constant by name or build the same string itself.
    /// </summary>
    public const string CREATE_PROJECT_COLORS_BUTTON_1 = "CREATE_PROJECT_COLORS_BUTTON_1";
    public const string CREATE_PROJECT_COLORS_BUTTON_2 = "CREATE_PROJECT_COLORS_BUTTON_2";
    public const string CREATE_PROJECT_COLORS_BUTTON_3 = "CREATE_PROJECT_COLORS_BUTTON_3";
    public const string CREATE_PROJECT_COLORS_BUTTON_4 = "CREATE_PROJECT_COLORS_BUTTON_4";
    public const string CREATE_PROJECT_COLORS_BUTTON_5 = "CREATE_PROJECT_COLORS_BUTTON_5";
    public const string CREATE_PROJECT_COLORS_BUTTON_6 = "CREATE_PROJECT_COLORS_BUTTON_6";
    public const string CREATE_PROJECT_COLORS_BUTTON_7 = "CREATE_PROJECT_COLORS_BUTTON_7";
    public const string CREATE_PROJECT_COLORS_BUTTON_8 = "CREATE_PROJECT_COLORS_BUTTON_8";
    public const string CREATE_PROJECT_COLORS_BUTTON_9 = "CREATE_PROJECT_COLORS_BUTTON_9";
    /// <summary>
    /// The custom color button sits outside the numbered series.
    /// </summary>
    public const string CREATE_PROJECT_COLORS_CUSTOM_COLOR_BUTTON = "CREATE_PROJECT_COLORS_CUSTOM_COLOR_BUTTON";

    // Idle Modal
    public const string IDLE_HEADING_LABEL = "IDLE_HEADING_LABEL";
    /// <summary>
    /// Idle modal button ids: discard, discard and continue, keep idle, and add idle as a new
    /// entry.
    /// </summary>
    public const string IDLE_DISCARD_BUTTON = "IDLE_DISCARD_BUTTON";
    public const string IDLE_DISCARD_AND_CONTINUE_BUTTON = "IDLE_DISCARD_AND_CONTINUE_BUTTON";
    public const string IDLE_KEEP_IDLE_BUTTON = "IDLE_KEEP_IDLE_BUTTON";
    public const string IDLE_ADD_IDLE_AS_NEW_ENTRY_BUTTON = "IDLE_ADD_IDLE_AS_NEW_ENTRY_BUTTON";

    // Split Entry Modal
    public const string SPLIT_SLIDER_ID = "SPLIT_SLIDER_ID";
    /// <summary>
    /// Split modal ids: a slider, a number box and two time labels.
    /// </summary>
    public const string SPLIT_START_AT_NUMBER_BOX_ID = "SPLIT_START_AT_NUMBER_BOX_ID";
    public const string SPLIT_START_TIME_LABEL_ID = "SPLIT_START_TIME_LABEL_ID";
    public const string SPLIT_END_TIME_LABEL_ID = "SPLIT_END_TIME_LABEL_ID";

    // Survey Modal
    public const string SURVEY_TITLE_LABEL_ID = "SURVEY_TITLE_LABEL_ID";
    /// <summary>
    /// Survey combo boxes each have a text box id that differs only by TEXT_BOX, one pair each for
    /// goals, sizes and models.
    /// </summary>
    public const string SURVEY_GOALS_COMBO_BOX_ID = "SURVEY_GOALS_COMBO_BOX_ID";
    public const string SURVEY_GOALS_COMBO_BOX_TEXT_BOX_ID = "SURVEY_GOALS_COMBO_BOX_TEXT_BOX_ID";
    public const string SURVEY_SIZES_COMBO_BOX_ID = "SURVEY_SIZES_COMBO_BOX_ID";
    public const string SURVEY_SIZES_COMBO_BOX_TEXT_BOX_ID = "SURVEY_SIZES_COMBO_BOX_TEXT_BOX_ID";
    public const string SURVEY_MODELS_COMBO_BOX_ID = "SURVEY_MODELS_COMBO_BOX_ID";
    public const string SURVEY_MODELS_COMBO_BOX_TEXT_BOX_ID = "SURVEY_MODELS_COMBO_BOX_TEXT_BOX_ID";

    // Unsubmit approvals modal
    public const string UNSUBMIT_APPROVALS_TEXT_BOX_ID = "UNSUBMIT_APPROVALS_TEXT_BOX_ID";

    // Windows
    public const string DETAILS_WINDOW_ID = "DETAILS_WINDOW_ID";
    /// <summary>
    /// Window ids each end in WINDOW_ID, which separates them from the control ids above that share
    /// their screen prefixes.
    /// </summary>
    public const string MAIN_WINDOW_ID = "MAIN_WINDOW_ID";
    public const string AUTO_TRACKER_WINDOW_ID = "AUTO_TRACKER_WINDOW_ID";
    public const string PREFERENCES_WINDOW_ID = "PREFERENCES_WINDOW_ID";
    public const string LOGIN_WINDOW_ID = "LOGIN_WINDOW_ID";
    public const string SUBDOMAIN_LOGIN_WINDOW_ID = "SUBDOMAIN_LOGIN_WINDOW_ID";
    public const string CUSTOM_DOMAIN_LOGIN_WINDOW_ID = "CUSTOM_DOMAIN_LOGIN_WINDOW_ID";
    /// <summary>
    /// The tray tooltip has a window id of its own in this group.
    /// </summary>
    public const string TRAY_TOOLTIP_WINDOW_ID = "TRAY_TOOLTIP_WINDOW_ID";

    // Modals
    public const string OK_MODAL_BUTTON_ID = "OK_MODAL_BUTTON_ID";
    /// <summary>
    /// The OK and cancel ids carry no modal prefix, so the same value serves any modal that uses
    /// them.
    /// </summary>
    public const string CANCEL_MODAL_BUTTON_ID = "CANCEL_MODAL_BUTTON_ID";
    /// <summary>
    /// Info modal subtitle and message labels are separate ids, alongside INFO_MODAL_ID for the
    /// modal itself.
    /// </summary>
    public const string INFO_MODAL_SUBTITLE_LABEL_ID = "INFO_MODAL_SUBTITLE_LABEL_ID";
    public const string INFO_MODAL_MESSAGE_LABEL_ID = "INFO_MODAL_MESSAGE_LABEL_ID";
    public const string INFO_MODAL_ID = "INFO_MODAL_ID";
    /// <summary>
    /// Create modal ids for project, task, tag and client. Each value ends in MODAL_ID, which
    /// separates it from the create field ids above.
    /// </summary>
    public const string CREATE_PROJECT_MODAL_ID = "CREATE_PROJECT_MODAL_ID";
    public const string CREATE_TASK_MODAL_ID = "CREATE_TASK_MODAL_ID";
    public const string CREATE_TAG_MODAL_ID = "CREATE_TAG_MODAL_ID";
    public const string CREATE_CLIENT_MODAL_ID = "CREATE_CLIENT_MODAL_ID";
    public const string IDLE_MODAL_ID = "IDLE_MODAL_ID";
    public const string CREATE_SHORTCUT_MODAL_ID = "CREATE_SHORTCUT_MODAL_ID";
    public const string WORSKSPACE_LOCKED_MODAL_ID = "WORSKSPACE_LOCKED_MODAL_ID";
    public const string ACCOUNT_VERIFICATION_MODAL_ID = "ACCOUNT_VERIFICATION_MODAL_ID";
    /// <summary>
    /// Split, survey and unsubmit modals each have their own id here, alongside the control ids
    /// listed in their groups above.
    /// </summary>
    public const string SPLIT_ENTRY_MODAL_ID = "SPLIT_ENTRY_MODAL_ID";
    public const string SURVEY_MODAL_ID = "SURVEY_MODAL_ID";
    public const string UNSUBMIT_APPROVAL_MODAL_ID = "UNSUBMIT_APPROVAL_MODAL_ID";

    // Custom fields
    public const string CHECK_CUSTOM_FIELD_TOGGLE_ID = "CHECK_CUSTOM_FIELD_TOGGLE_ID_{0}";
    /// <summary>
    /// Custom field templates put {0} after ID_, unlike the container templates, so 7 gives
    /// LINK_CUSTOM_FIELD_URL_TEXT_BOX_ID_7. The argument can be any object, since string.Format
    /// inserts its ToString text.
    /// </summary>
    public const string LINK_CUSTOM_FIELD_URL_TEXT_BOX_ID = "LINK_CUSTOM_FIELD_URL_TEXT_BOX_ID_{0}";
    public const string MULTI_SELECT_CUSTOM_FIELD_COMBO_BOX_ID = "MULTI_SELECT_CUSTOM_FIELD_COMBO_BOX_ID_{0}";
    public const string SINGLE_SELECT_CUSTOM_FIELD_COMBO_BOX_ID = "SINGLE_SELECT_CUSTOM_FIELD_COMBO_BOX_ID_{0}";
    public const string TEXT_CUSTOM_FIELD_TEXT_BOX_ID = "TEXT_CUSTOM_FIELD_TEXT_BOX_ID_{0}";
    /// <summary>
    /// Numeric field template; formatting it with 0 gives NUMERIC_CUSTOM_NUMBER_BOX_ID_0, and
    /// leaving it unformatted keeps the literal {0}.
    /// </summary>
    public const string NUMERIC_CUSTOM_NUMBER_BOX_ID = "NUMERIC_CUSTOM_NUMBER_BOX_ID_{0}";
}
