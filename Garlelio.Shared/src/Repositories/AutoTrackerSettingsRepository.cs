/*
 * Stores one auto-tracker settings record (AutoTrackerSettingsOld) per user in a SQLite table,
 * giving RepositoryBase the table definition, a row-to-object mapping, and the insert, update and
 * delete queries. Update and delete both find rows by UserId, so that column acts as the key.
 * Column positions matter: the reader uses fixed ordinals that follow the order in
 * CreateTableQuery, and the migration appends missing columns in that same order. Values are
 * written as strings, with the two times in an invariant "MM/dd/yyyy HH:mm" form that the reader
 * parses back.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model.Deprecated;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.Interfaces;
using Garlelio.Shared.Repositories.Queries;
using Garlelio.Shared.Repositories.Queries.Base;
using Microsoft.Data.Sqlite;
using System;
using System.Globalization;

namespace Garlelio.Shared.Repositories
{
    /// <summary>
    /// Maps AutoTrackerSettingsOld to rows of the AutoTrackerSettings table through the hooks
    /// RepositoryBase calls to create, read, write and migrate it.
    /// </summary>
    public class AutoTrackerSettingsRepository : RepositoryBase<AutoTrackerSettingsOld>, IAutoTrackerSettingsRepository
    {
        /// <summary>
        /// Every query and the migration use these names as the column names. If one is renamed, an
        /// existing database keeps the old column and the migration adds a second one under the new
        /// name.
        /// </summary>
        public const string HIDE_ADDED_ITEMS = "HideAddedItems";
        public const string IS_GROUP_VIEW_VISIBLE = "IsGroupViewVisible";
        public const string IS_STARTED = "IsStarted";
        public const string MIN_SECONDS = "MinSeconds";
        public const string IS_AUTOSTART_ON = "IsAutoStartOn";
        public const string GROUP_BY_APP_NAME_AND_DESCRIPTION = "GroupByAppNameAndDescription";
        public const string SPECIFIC_LOGGING_HOURS_ARE_SET = "SpecificLoggingHoursAreSet";
        public const string START_AT = "StartAutotrackerAt";
        public const string START_STOP_WITH_GARLELIO = "StartAndStopWithGarlelio";
        public const string STOP_AT = "StopAutotrackerAt";
        public const string TRACK_ON_FRIDAY = "TrackOnFriday";
        public const string TRACK_ON_MONDAY = "TrackOnMonday";
        public const string TRACK_ON_SATURDAY = "TrackOnSaturday";
        public const string TRACK_ON_SUNDAY = "TrackOnSunday";
        public const string TRACK_ON_THURSDAY = "TrackOnThursday";
        public const string TRACK_ON_TUESDAY = "TrackOnTuesday";
        public const string TRACK_ON_WEDNESDAY = "TrackOnWednesday";
        public const string TRACK_URL = "TrackUrl";
        /// <summary>
        /// UserId is the match for updates and deletes and is left out of the update's value list,
        /// so only an insert sets it.
        /// </summary>
        public const string USER_ID = "UserId";

        public AutoTrackerSettingsRepository(string databasePath) : base(databasePath) { }

        public override string TableName => "AutoTrackerSettings";

        /// <summary>
        /// Declaration order fixes the ordinals that CreateDataFromReader reads: IS_STARTED is 0,
        /// MIN_SECONDS 1, TRACK_URL 2, then HIDE_ADDED_ITEMS 3 through
        /// GROUP_BY_APP_NAME_AND_DESCRIPTION 18. IF_NOT_EXISTS leaves an existing table as it is,
        /// so any columns it lacks come only from UpdateTableToLatestVersion.
        /// </summary>
        protected override DBQueryBase CreateTableQuery => new CreateTableQuery(
            DbKeyWords.IF_NOT_EXISTS,
            new QueryData(IS_STARTED, type: DbDataTypes.BOOLEAN),
            new QueryData(MIN_SECONDS, type: DbDataTypes.INTEGER),
            new QueryData(TRACK_URL, type: DbDataTypes.BOOLEAN),
            new QueryData(HIDE_ADDED_ITEMS, type: DbDataTypes.BOOLEAN),
            new QueryData(IS_GROUP_VIEW_VISIBLE, type: DbDataTypes.BOOLEAN),
            new QueryData(SPECIFIC_LOGGING_HOURS_ARE_SET, type: DbDataTypes.BOOLEAN),
            new QueryData(START_STOP_WITH_GARLELIO, type: DbDataTypes.BOOLEAN),
            new QueryData(TRACK_ON_MONDAY, type: DbDataTypes.BOOLEAN),
            new QueryData(TRACK_ON_TUESDAY, type: DbDataTypes.BOOLEAN),
            new QueryData(TRACK_ON_WEDNESDAY, type: DbDataTypes.BOOLEAN),
            new QueryData(TRACK_ON_THURSDAY, type: DbDataTypes.BOOLEAN),
            new QueryData(TRACK_ON_FRIDAY, type: DbDataTypes.BOOLEAN),
            new QueryData(TRACK_ON_SATURDAY, type: DbDataTypes.BOOLEAN),
            new QueryData(TRACK_ON_SUNDAY, type: DbDataTypes.BOOLEAN),
            new QueryData(START_AT, type: DbDataTypes.DATETIME),
            new QueryData(STOP_AT, type: DbDataTypes.DATETIME),
            new QueryData(IS_AUTOSTART_ON, type: DbDataTypes.BOOLEAN),
            new QueryData(USER_ID, type: DbDataTypes.NVARCHAR100),
            new QueryData(GROUP_BY_APP_NAME_AND_DESCRIPTION, type: DbDataTypes.BOOLEAN)
            );

        /// <summary>
        /// Reads by position, so it depends on the column order above. The first three columns are
        /// read directly, without a fallback. The rest go through DbHelper.ReadSafe with a fallback
        /// value: false for most, true for IsGroupViewVisible, DateTime.MinValue for the two times
        /// and an empty string for UserId. Ordinals 5 to 13 and 16 are tested with IsDBNull first,
        /// so a NULL there yields false.
        /// </summary>
        protected override AutoTrackerSettingsOld CreateDataFromReader(SqliteDataReader reader) => new()
        {
            IsStarted = reader.GetBoolean(0),
            MinSeconds = reader.GetInt32(1),
            TrackUrLs = reader.GetBoolean(2),
            HideAddedItems = DbHelper.ReadSafe(() => reader.GetBoolean(3), false),
            IsGroupViewVisible = DbHelper.ReadSafe(() => reader.GetBoolean(4), true),
            SpecificLoggingHoursAreSet = DbHelper.ReadSafe(() => !reader.IsDBNull(5) && reader.GetBoolean(5), false),
            StartAndStopWithGarlelio = DbHelper.ReadSafe(() => !reader.IsDBNull(6) && reader.GetBoolean(6), false),
            TrackOnMonday = DbHelper.ReadSafe(() => !reader.IsDBNull(7) && reader.GetBoolean(7), false),
            TrackOnTuesday = DbHelper.ReadSafe(() => !reader.IsDBNull(8) && reader.GetBoolean(8), false),
            TrackOnWednesday = DbHelper.ReadSafe(() => !reader.IsDBNull(9) && reader.GetBoolean(9), false),
            TrackOnThursday = DbHelper.ReadSafe(() => !reader.IsDBNull(10) && reader.GetBoolean(10), false),
            TrackOnFriday = DbHelper.ReadSafe(() => !reader.IsDBNull(11) && reader.GetBoolean(11), false),
            TrackOnSaturday = DbHelper.ReadSafe(() => !reader.IsDBNull(12) && reader.GetBoolean(12), false),
            TrackOnSunday = DbHelper.ReadSafe(() => !reader.IsDBNull(13) && reader.GetBoolean(13), false),
            StartAutotrackerAt = DbHelper.ReadSafe(() => DateTimeUtil.ParseAtDateTime(reader.GetString(14)), DateTime.MinValue),
            StopAutotrackerAt = DbHelper.ReadSafe(() => DateTimeUtil.ParseAtDateTime(reader.GetString(15)), DateTime.MinValue),
            IsAutoStartOn = DbHelper.ReadSafe(() => !reader.IsDBNull(16) && reader.GetBoolean(16), false),
            UserId = DbHelper.ReadSafe(() => reader.GetString(17), string.Empty),
            GroupByAppAndDescription = DbHelper.ReadSafe(() => reader.GetBoolean(18), false)
        };

        /// <summary>
        /// Matches only on UserId and ignores the other fields of data, so every row carrying that
        /// id is removed.
        /// </summary>
        protected override DeleteQuery CreateDeleteQuery(AutoTrackerSettingsOld data) => new(
                    tableRows: "*",
                    new QueryData(USER_ID, data.UserId)
                    );

        /// <summary>
        /// Writes every column, UserId included. Booleans go in as "True" or "False" from
        /// bool.ToString(). The times use a fixed format with the invariant culture, so the text
        /// does not depend on the machine's locale. Seconds are dropped, so 14:05:59 is stored and
        /// read back as 14:05. The order differs from CreateTableQuery, but each value is paired
        /// with its column name.
        /// </summary>
        protected override InsertQuery CreateInsertQuery(AutoTrackerSettingsOld data) => new(
                    null,
                    new QueryData(IS_STARTED, data.IsStarted.ToString()),
                    new QueryData(MIN_SECONDS, data.MinSeconds.ToString()),
                    new QueryData(HIDE_ADDED_ITEMS, data.HideAddedItems.ToString()),
                    new QueryData(IS_GROUP_VIEW_VISIBLE, data.IsGroupViewVisible.ToString()),
                    new QueryData(TRACK_URL, data.TrackUrLs.ToString()),
                    new QueryData(SPECIFIC_LOGGING_HOURS_ARE_SET, data.SpecificLoggingHoursAreSet.ToString()),
                    new QueryData(START_STOP_WITH_GARLELIO, data.StartAndStopWithGarlelio.ToString()),
                    new QueryData(TRACK_ON_MONDAY, data.TrackOnMonday.ToString()),
                    new QueryData(TRACK_ON_TUESDAY, data.TrackOnTuesday.ToString()),
                    new QueryData(TRACK_ON_WEDNESDAY, data.TrackOnWednesday.ToString()),
                    new QueryData(TRACK_ON_THURSDAY, data.TrackOnThursday.ToString()),
                    new QueryData(TRACK_ON_FRIDAY, data.TrackOnFriday.ToString()),
                    new QueryData(TRACK_ON_SATURDAY, data.TrackOnSaturday.ToString()),
                    new QueryData(TRACK_ON_SUNDAY, data.TrackOnSunday.ToString()),
                    new QueryData(START_AT, data.StartAutotrackerAt.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture)),
                    new QueryData(STOP_AT, data.StopAutotrackerAt.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture)),
                    new QueryData(IS_AUTOSTART_ON, data.IsAutoStartOn.ToString()),
                    new QueryData(USER_ID, data.UserId),
                    new QueryData(GROUP_BY_APP_NAME_AND_DESCRIPTION, data.GroupByAppAndDescription.ToString())
                    );

        /// <summary>
        /// The first list holds the new values for every column except UserId, and the second
        /// matches rows on data.UserId. Values are formatted exactly as in the insert, so the
        /// reader parses text from either query the same way.
        /// </summary>
        protected override UpdateQuery CreateUpdateQuery(AutoTrackerSettingsOld data) => new(
                [
                    new QueryData(IS_STARTED, data.IsStarted.ToString()),
                new QueryData(MIN_SECONDS, data.MinSeconds.ToString()),
                new QueryData(TRACK_URL, data.TrackUrLs.ToString()),
                new QueryData(HIDE_ADDED_ITEMS, data.HideAddedItems.ToString()),
                new QueryData(IS_GROUP_VIEW_VISIBLE, data.IsGroupViewVisible.ToString()),
                new QueryData(SPECIFIC_LOGGING_HOURS_ARE_SET, data.SpecificLoggingHoursAreSet.ToString()),
                new QueryData(START_STOP_WITH_GARLELIO, data.StartAndStopWithGarlelio.ToString()),
                new QueryData(TRACK_ON_MONDAY, data.TrackOnMonday.ToString()),
                new QueryData(TRACK_ON_TUESDAY, data.TrackOnTuesday.ToString()),
                new QueryData(TRACK_ON_WEDNESDAY, data.TrackOnWednesday.ToString()),
                new QueryData(TRACK_ON_THURSDAY, data.TrackOnThursday.ToString()),
                new QueryData(TRACK_ON_FRIDAY, data.TrackOnFriday.ToString()),
                new QueryData(TRACK_ON_SATURDAY, data.TrackOnSaturday.ToString()),
                new QueryData(TRACK_ON_SUNDAY, data.TrackOnSunday.ToString()),  
                new QueryData(START_AT, data.StartAutotrackerAt.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture)),
                new QueryData(STOP_AT, data.StopAutotrackerAt.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture)),
                new QueryData(IS_AUTOSTART_ON, data.IsAutoStartOn.ToString()),
                new QueryData(GROUP_BY_APP_NAME_AND_DESCRIPTION, data.GroupByAppAndDescription.ToString())
                ], [new QueryData(USER_ID, data.UserId)]);

        /// <summary>
        /// Brings a table from an earlier schema up to the current columns. Each call adds a column
        /// only when it is missing, so running this again changes nothing. The calls follow the
        /// CreateTableQuery order from HIDE_ADDED_ITEMS on, so in a table that began with only the
        /// first three columns the added ones land at ordinals 3 to 18, where the reader expects
        /// them. Existing rows get NULL in the new columns.
        /// </summary>
        protected override void UpdateTableToLatestVersion()
        {
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, HIDE_ADDED_ITEMS, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, IS_GROUP_VIEW_VISIBLE, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, SPECIFIC_LOGGING_HOURS_ARE_SET, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, START_STOP_WITH_GARLELIO, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, TRACK_ON_MONDAY, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, TRACK_ON_TUESDAY, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, TRACK_ON_WEDNESDAY, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, TRACK_ON_THURSDAY, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, TRACK_ON_FRIDAY, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, TRACK_ON_SATURDAY, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, TRACK_ON_SUNDAY, DbDataTypes.BOOLEAN);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, START_AT, DbDataTypes.DATETIME);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, STOP_AT, DbDataTypes.DATETIME);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, IS_AUTOSTART_ON, DbDataTypes.BOOLEAN);
            // Rows stored before this column existed hold NULL in it. An equality match on a
            // user's id never matches NULL, so update and delete cannot reach those rows.
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, USER_ID, DbDataTypes.NVARCHAR100);
            // A new column has to be appended at the end both here and in CreateTableQuery, and
            // read at the next ordinal, to keep positions aligned.
            DbHelper.AddColumnIfNotExists(_databasePath, TableName, GROUP_BY_APP_NAME_AND_DESCRIPTION, DbDataTypes.BOOLEAN);
        }
    }
}
