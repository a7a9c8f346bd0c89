/*
 * Persists analytics events as rows of the DataAnalytics SQLite table, giving RepositoryBase the
 * table name, the column layout, a reader-to-model mapping and the query objects for insert,
 * delete and update. The column-name constants tie these together: the create query, the insert
 * and update values, the delete key and the migration all use them. As a result, the column order
 * in the create query also fixes the reader ordinals. UpdateTableToLatestVersion brings older
 * tables up to the four workspace-user counter columns.
 */
using System.Data;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.Interfaces;
using Garlelio.Shared.Repositories.Queries;
using Garlelio.Shared.Repositories.Queries.Base;
using Garlelio.Shared.Model;
using Microsoft.Data.Sqlite;

namespace Garlelio.Shared.Repositories;

public class DataAnalyticsRepository : RepositoryBase<DataAnalytics>, IDataAnalyticsRepository
{
    public DataAnalyticsRepository(string databasePath) : base(databasePath)
    {
    }

    /// <summary>
    /// Public column names, used by every query built here; renaming one changes the column that
    /// the table, the reads and the writes all use.
    /// </summary>
    public const string APP_VERSION = "AppVersion";
    public const string EVENT = "Event";
    public const string EVENT_TIMESTAMP = "EventTimeStamp";
    public const string FEATURE_NAME = "FeatureName";
    public const string ID = "Id";
    public const string LOCATION = "Location";
    public const string MODULE_NAME = "ModuleName";
    public const string NETWORK_TYPE = "NetworkType";
    public const string OS_TYPE = "OsType";
    public const string OS_VERSION = "OsVersion";
    public const string PLATFORM = "Platform";
    public const string SCREEN_RESOLUTION = "ScreenResolution";
    public const string SESSION_ID = "SessionId";
    public const string USER_ID = "UserId";
    public const string WORKSPACE_ID = "WorkspaceId";
    public const string WS_USERS = "WsUsers";
    public const string WS_USERS_ACTIVATED = "WsUsersActivated";
    public const string WS_USERS_DEACTIVATED = "WsUsersDeactivated";
    public const string WS_USERS_INVITED = "WsUsersInvited";

    public override string TableName => "DataAnalytics";

    /// <summary>
    /// Id carries no constraint, so the table has no primary key and several rows may share an Id;
    /// a delete or update keyed on Id then affects each such row. The four INTEGER counters come
    /// last, which matches ordinals 15 to 18 in the reader.
    /// </summary>
    protected override CreateTableQuery CreateTableQuery =>
        new("IF NOT EXISTS",
            new QueryData(ID, null, "NVARCHAR(3000)", null),
            new QueryData(PLATFORM, null, "NVARCHAR(40)", null),
            new QueryData(WORKSPACE_ID, null, "NVARCHAR(40)", null),
            new QueryData(USER_ID, null, "NVARCHAR(40)", null),
            new QueryData(SESSION_ID, null, "NVARCHAR(100)", null),
            new QueryData(MODULE_NAME, null, "NVARCHAR(40)", null),
            new QueryData(FEATURE_NAME, null, "NVARCHAR(40)", null),
            new QueryData(EVENT, null, "NVARCHAR(40)", null),
            new QueryData(EVENT_TIMESTAMP, null, "NVARCHAR(40)", null),
            new QueryData(APP_VERSION, null, "NVARCHAR(15)", null),
            new QueryData(OS_TYPE, null, "NVARCHAR(40)", null),
            new QueryData(OS_VERSION, null, "NVARCHAR(40)", null),
            new QueryData(LOCATION, null, "NVARCHAR(40)", null),
            new QueryData(SCREEN_RESOLUTION, null, "NVARCHAR(40)", null),
            new QueryData(NETWORK_TYPE, null, "NVARCHAR(40)", null),
            new QueryData(WS_USERS, null, "INTEGER", null),
            new QueryData(WS_USERS_ACTIVATED, null, "INTEGER", null),
            new QueryData(WS_USERS_DEACTIVATED, null, "INTEGER", null),
            new QueryData(WS_USERS_INVITED, null, "INTEGER", null)
        );

    /// <summary>
    /// Reads by position, so ordinals 0 to 18 must follow the column order of the create query.
    /// Each counter is checked for NULL by column name and falls back to 0. For example, a row
    /// stored before UpdateTableToLatestVersion added WsUsers holds NULL there and reads back as
    /// wsUsers 0.
    /// </summary>
    protected override DataAnalytics CreateDataFromReader(SqliteDataReader reader)
    {
        return new DataAnalytics
        {
            id = reader.GetString(0),
            platform = reader.GetString(1),
            workspaceId = reader.GetString(2),
            userId = reader.GetString(3),
            sessionId = reader.GetString(4),
            moduleName = reader.GetString(5),
            featureName = reader.GetString(6),
            @event = reader.GetString(7),
            eventTimeStamp = reader.GetString(8),
            appVersion = reader.GetString(9),
            osType = reader.GetString(10),
            osVersion = reader.GetString(11),
            location = reader.GetString(12),
            screenResolution = reader.GetString(13),
            networkType = reader.GetString(14),
            wsUsers = reader.IsDBNull(WS_USERS) ? 0 : reader.GetInt32(15),
            wsUsersActivated = reader.IsDBNull(WS_USERS_ACTIVATED) ? 0 : reader.GetInt32(16),
            wsUsersDeactivated = reader.IsDBNull(WS_USERS_DEACTIVATED) ? 0 : reader.GetInt32(17),
            wsUsersInvited = reader.IsDBNull(WS_USERS_INVITED) ? 0 : reader.GetInt32(18)
        };
    }

    /// <summary>
    /// Matches on Id alone. The "*" argument has no effect, since DeleteQuery builds DELETE FROM
    /// DataAnalytics plus a where clause from the query data only.
    /// </summary>
    protected override DeleteQuery CreateDeleteQuery(DataAnalytics data)
    {
        return new DeleteQuery("*",
            new QueryData(ID, data.id, "NVARCHAR(3000)", null)
        );
    }

    /// <summary>
    /// Needed because the create query runs with IF NOT EXISTS and leaves an existing table's
    /// columns as they were; this adds the four INTEGER counters to such a table so that old and
    /// new tables share one layout.
    /// </summary>
    protected override void UpdateTableToLatestVersion()
    {
        DbHelper.AddColumnIfNotExists(_databasePath, TableName, WS_USERS, "INTEGER");
        DbHelper.AddColumnIfNotExists(_databasePath, TableName, WS_USERS_ACTIVATED, "INTEGER");
        DbHelper.AddColumnIfNotExists(_databasePath, TableName, WS_USERS_DEACTIVATED, "INTEGER");
        DbHelper.AddColumnIfNotExists(_databasePath, TableName, WS_USERS_INVITED, "INTEGER");
    }

    /// <summary>
    /// Writes every column in create-table order, as INSERT INTO DataAnalytics
    /// (Id,Platform,...,WsUsersInvited) VALUES(...). The counters go in as text through ToString,
    /// so wsUsers 5 becomes the value "5".
    /// </summary>
    protected override InsertQuery CreateInsertQuery(DataAnalytics data)
    {
        return new InsertQuery(null,
            new QueryData(ID, data.id),
            new QueryData(PLATFORM, data.platform),
            new QueryData(WORKSPACE_ID, data.workspaceId),
            new QueryData(USER_ID, data.userId),
            new QueryData(SESSION_ID, data.sessionId),
            new QueryData(MODULE_NAME, data.moduleName),
            new QueryData(FEATURE_NAME, data.featureName),
            new QueryData(EVENT, data.@event),
            new QueryData(EVENT_TIMESTAMP, data.eventTimeStamp),
            new QueryData(APP_VERSION, data.appVersion),
            new QueryData(OS_TYPE, data.osType),
            new QueryData(OS_VERSION, data.osVersion),
            new QueryData(LOCATION, data.location),
            new QueryData(SCREEN_RESOLUTION, data.screenResolution),
            new QueryData(NETWORK_TYPE, data.networkType),
            new QueryData(WS_USERS, data.wsUsers.ToString()),
            new QueryData(WS_USERS_ACTIVATED, data.wsUsersActivated.ToString()),
            new QueryData(WS_USERS_DEACTIVATED, data.wsUsersDeactivated.ToString()),
            new QueryData(WS_USERS_INVITED, data.wsUsersInvited.ToString())
        );
    }

    /// <summary>
    /// Rewrites only the four counters of the rows whose Id equals data.id, and every other column
    /// keeps its stored value. UpdateQuery puts the set items first and the where item last in its
    /// query data list.
    /// </summary>
    protected override UpdateQuery CreateUpdateQuery(DataAnalytics data)
    {
        return new UpdateQuery(setQueries: new List<QueryData>()
                {
                    new QueryData(WS_USERS, data.wsUsers.ToString()),
                    new QueryData(WS_USERS_ACTIVATED, data.wsUsersActivated.ToString()),
                    new QueryData(WS_USERS_DEACTIVATED, data.wsUsersDeactivated.ToString()),
                    new QueryData(WS_USERS_INVITED, data.wsUsersInvited.ToString())
                },
                whereQueries: new List<QueryData>() { new QueryData(ID, data.id) }
            );
    }
}
