/*
 * URLs and path fragments for the web app, API, update feeds and staging mail tools, kept as const
 * strings. C# compiles these values into any assembly that uses them, so changing one means
 * rebuilding those callers too.
 */
namespace Garlelio.Shared.Helpers;

public static class Endpoints
{
    /// <summary>
    /// Values starting with '/' are paths that get appended to a base address. The bare words
    /// further down, such as "billable" or "start", carry no slash, so whoever joins them must add
    /// the separator.
    /// </summary>
    public const string ACCOUNT_SETTINGS = "/user/preferences";
    public const string APP_CAST_REAL_URL = "https://tracker.example/downloads/softwareUpdate/appCast.xml";
    public const string APP_CAST_TEST_URL = "https://s3api.devstorage.example/updates/appCast.xml";
    public const string BILLABLE_REQUEST = "billable";
    public const string GARLELIO_WEB_URL = "https://app.tracker.example";
    public const string CREATE_ACCOUNT_URL = "https://app.tracker.example/signup";
    public const string CUSTOM_FIELD_REQUEST = "custom-field";
    public const string DATA_ANALYTICS_URL = "https://api.tracker.example/porcos/events/apps";
    public const string DESCRIPTION_REQUEST = "description";
    public const string END_TIME_REQUEST = "end";
    public const string INTERNET_CHECK_URL = "https://global.api.tracker.example/health";
    public const string PROJECT_AND_TASK_REQUEST = "projectAndTask";
    public const string PROJECT_REQUEST = "project";
    public const string REDIRECT_URL_SUFFIX = "/redirect/8";
    public const string REPORTS = "/reports/summary";
    public const string ROADMAP_URL = "https://tracker.example/roadmap";
    public const string SCREENSHOTS = "/activity/screenshots";
    public const string SCREENSHOTS_ENDPOINT = "/screenshots";
    /// <summary>
    /// The tokens here are named, not numbered, so string.Format would reject them. The caller has
    /// to replace {workspaceId} and {timeEntryId} by name.
    /// </summary>
    public const string SCREENSHOTS_URL = "/workspaces/{workspaceId}/time-entries/{timeEntryId}/screenshots";
    /// <summary>
    /// This is a positional format string. In string.Format, the first argument fills the query
    /// after "to:" and the second fills the limit, so passing 5 ends the URL with "limit=5".
    /// </summary>
    public const string STAGE_MAIL_CATCHER_URL = "https://mailcatcher.stage.tracker.example/api/v1/search?query=to:{0}&is:unread&limit={1}";
    public const string CAKE_ACCOUNT_MAIL_CATCHER_URL = " https://mailcatcher.stage.marketplace.example/api/v1/search?kind=to&query={0}&limit={1}";
    public const string START_TIME_REQUEST = "start";
    public const string TAGS_REQUEST = "tags";
    public const string TIME_INTERVAL_REQUEST = "timeInterval";
    public const string TRACKER = "/tracker";
}
