/*
 * Message type names sent over the socket, one const per event.
 */
namespace Garlelio.Shared.WebSockets;

/// <summary>
/// As consts, these strings are compiled into every assembly that uses them, so changing a value
/// means rebuilding those callers.
/// </summary>
public static class SocketMessages
{
    public const string UPDATE_DASHBOARD_TIMERS = "UPDATE_DASHBOARD_TIMERS";
    /// <summary>
    /// Most values repeat their constant names, but the entry constants drop the TIME_ prefix that
    /// their values carry. Handlers should compare against the constants, not against strings typed
    /// from the names.
    /// </summary>
    public const string ENTRY_STARTED = "TIME_ENTRY_STARTED";
    public const string ENTRY_STOPPED = "TIME_ENTRY_STOPPED";
    public const string ENTRY_DELETED = "TIME_ENTRY_DELETED";
    public const string ENTRY_UPDATED = "TIME_ENTRY_UPDATED";
    public const string ENTRY_CREATED = "TIME_ENTRY_CREATED";

    public const string PROJECT_CREATED = "PROJECT_CREATED";
    public const string PROJECT_UPDATED = "PROJECT_UPDATED";
    public const string PROJECT_DELETED = "PROJECT_DELETED";

    /// <summary>
    /// This is a distinct message from PROJECT_UPDATED, so a handler for one does not receive the
    /// other.
    /// </summary>
    public const string PROJECT_FAVORITES_UPDATED = "PROJECT_FAVORITES_UPDATED";

    public const string TASK_CREATED = "TASK_CREATED";
    public const string TASK_UPDATED = "TASK_UPDATED";
    public const string TASK_DELETED = "TASK_DELETED";

    /// <summary>
    /// Likewise kept separate from TASK_UPDATED.
    /// </summary>
    public const string TASK_FAVORITES_UPDATED = "TASK_FAVORITES_UPDATED";

    public const string CLIENT_CREATED = "CLIENT_CREATED";
    public const string CLIENT_UPDATED = "CLIENT_UPDATED";
    public const string CLIENT_DELETED = "CLIENT_DELETED";

    public const string TAG_CREATED = "TAG_CREATED";
    public const string TAG_UPDATED = "TAG_UPDATED";
    public const string TAG_DELETED = "TAG_DELETED";

    public const string USER_SETTINGS_UPDATED = "USER_SETTINGS_UPDATED";
    public const string USER_EMAIL_VERIFIED = "USER_EMAIL_VERIFIED";
    public const string USER_EMAIL_CHANGED = "USER_EMAIL_CHANGED";

    public const string PROFILE_UPDATED = "PROFILE_UPDATED";

    public const string APPROVAL_REQUEST_APPROVED = "APPROVAL_REQUEST_APPROVED";

    public const string CUSTOM_FIELD_UPDATED = "CUSTOM_FIELD_UPDATED";

    public const string TIME_TRACKING_SETTINGS_UPDATED = "TIME_TRACKING_SETTINGS_UPDATED";

    /// <summary>
    /// The _V1 value is a separate string from WORKSPACE_SETTINGS_UPDATED, so a handler must match
    /// each one explicitly to react to both.
    /// </summary>
    public const string WORKSPACE_SETTINGS_UPDATED_V1 = "WORKSPACE_SETTINGS_UPDATED_V1";
    public const string WORKSPACE_SETTINGS_UPDATED = "WORKSPACE_SETTINGS_UPDATED";

    public const string NEW_NOTIFICATIONS = "NEW_NOTIFICATIONS";
    /// <summary>
    /// These workspace-level messages sit beside the entity events but name changes to the active
    /// workspace, new notifications and workspace locking.
    /// </summary>
    public const string ACTIVE_WORKSPACE_CHANGED = "ACTIVE_WORKSPACE_CHANGED";
    public const string WORKSPACE_LOCKED_FOR_TRANSFER = "WORKSPACE_LOCKED_FOR_TRANSFER";
}
