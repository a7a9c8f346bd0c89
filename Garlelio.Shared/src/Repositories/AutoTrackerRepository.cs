/*
 * Stores TrackingItem records in a SQLite table and reads them back, with each column of a row
 * mapped to an item field by position. Insert, update and delete queries are built from an item,
 * with dates written as invariant "yyyy-MM-dd HH:mm:ss" text and the icon as Base64. Reading a row
 * parses the dates, decodes the icon and may rebuild the end time from the start and total time.
 * Upgrading the table checks the earliest start time and, if it is not in the year-first form,
 * rewrites Start and End in place.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.Interfaces;
using Garlelio.Shared.Repositories.Queries;
using Garlelio.Shared.Repositories.Queries.Base;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Garlelio.Shared.Repositories
{
    /// <summary>
    /// Row reads depend on the column order set in CreateTableQuery, so the ordinals in
    /// CreateDataFromReader and the index in NeedDateFormatMigrating must change together with it.
    /// </summary>
    public class AutoTrackerRepository : RepositoryBase<TrackingItem>, IAutoTrackerRepository
    {
        public AutoTrackerRepository(string databasePath) : base(databasePath) { }

        public override string TableName { get { return "AutoTrackerItems"; } }

        /// <summary>
        /// Column names shared by the table definition, the insert and update queries and the date
        /// migration; renaming one changes which stored column is used.
        /// </summary>
        public const string DESCRIPTION = "Description";
        public const string END_TIME = "EndTime";
        public const string ICON = "Icon";
        public const string IDLE_SECONDS = "IdleSeconds";
        public const string IS_ENTRY_CREATED = "IsEntryCreated";
        public const string NAME = "Name";
        public const string START_TIME = "StartTime";
        public const string TOTAL_TIME = "TotalTime";
        public const string URL = "Url";

        /// <summary>
        /// Rewrites a month-first value such as "03/14/2024 09:05" (16 chars) or "03/14/2024
        /// 09:05:30" (19 chars) into "2024-03-14 09:05:00" or "2024-03-14 09:05:30"; other lengths
        /// and values already year-first (a '-' after the year) are left as they are.
        /// </summary>
        private const string UPDATE_AT_DATE_FORMAT_QUERY = @"
            UPDATE {0}
            SET {1} =
                   substr({1}, 7, 4) || '-' ||
                   substr({1}, 1, 2) || '-' ||
                   substr({1}, 4, 2) || ' ' ||
                   substr({1}, 12) ||
                   CASE 
                       WHEN length({1}) = 16 THEN ':00'
                       ELSE ''
                   END
            WHERE 
                {1} IS NOT NULL
                AND {1} != ''
                AND (length({1}) = 16 OR length({1}) = 19)
                AND substr({1}, 5, 1) != '-';";

        /// <summary>
        /// Columns are listed alphabetically, which gives ordinal 0 for Description up to 9 for
        /// Url; both dates and TotalTime are kept as text.
        /// </summary>
        protected override CreateTableQuery CreateTableQuery =>
            new CreateTableQuery(
                "IF NOT EXISTS",
                new QueryData(DESCRIPTION, null, "NVARCHAR(3000)"),
                new QueryData(END_TIME, null, "TEXT"),
                new QueryData(ICON, null, "TEXT"),
                new QueryData("Id", null, "NVARCHAR(20)"),
                new QueryData(IDLE_SECONDS, null, "INTEGER"),
                new QueryData(IS_ENTRY_CREATED, null, "BOOLEAN"),
                new QueryData(NAME, null, "NVARCHAR(1000)"),
                new QueryData(START_TIME, null, "TEXT"),
                new QueryData(TOTAL_TIME, null, "TEXT"),
                new QueryData(URL, null, "NVARCHAR(3000)"));

        /// <summary>
        /// Maps one row by ordinal, so it assumes all ten columns are selected in table order.
        /// </summary>
        protected override TrackingItem CreateDataFromReader(SqliteDataReader reader)
        {
            var trackingItem = new TrackingItem()
            {
                Description = reader.GetString(0),
                End = DateTimeUtil.ParseAtDateTime(reader.GetString(1)),
                id = reader.GetString(3),
                IdleSeconds = reader.GetInt32(4),
                IsEntryCreated = reader.GetBoolean(5),
                Name = reader.GetString(6),
                Start = DateTimeUtil.ParseAtDateTime(reader.GetString(7)),
                TotalTime = reader.GetTimeSpan(8),
                Url = reader.GetString(9)
            };

            // An empty or whitespace icon gives an empty array instead of a failed Base64 decode.
            string iconBase64 = reader.GetString(2);
            trackingItem.Icon = string.IsNullOrWhiteSpace(iconBase64)
                ? Array.Empty<byte>()
                : Convert.FromBase64String(iconBase64);

            // When a duration exists and both times have zero seconds, as values rewritten from
            // the 16-char form do, End is rebuilt from Start: Start 09:05:00 with TotalTime
            // 00:12:34 gives End 09:17:34. If Start is null, End becomes null.
            if (trackingItem.TotalTime.TotalSeconds > 0
                && trackingItem.End.GetValueOrDefault().Second == 0 && trackingItem.Start.GetValueOrDefault().Second == 0)
            {
                trackingItem.End = trackingItem.Start + trackingItem.TotalTime;
            }

            return trackingItem;
        }

        /// <summary>
        /// Removes the row whose Id matches the item.
        /// </summary>
        protected override DeleteQuery CreateDeleteQuery(TrackingItem data) =>
            new DeleteQuery("*", new QueryData("Id", data.id, "NVARCHAR(20)"));

        /// <summary>
        /// Start and End must have values; reading Value on a null one throws
        /// InvalidOperationException before any query is built. A null or empty icon is stored as
        /// an empty string, which CreateDataFromReader turns back into an empty array.
        /// </summary>
        protected override InsertQuery CreateInsertQuery(TrackingItem data)
        {
            return new InsertQuery(
                null,
                new QueryData(DESCRIPTION, data.Description),
                new QueryData(END_TIME,
                    data.End!.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                new QueryData(ICON, data.Icon?.Length > 0 ? Convert.ToBase64String(data.Icon) : string.Empty),
                new QueryData("Id", data.id),
                new QueryData(IDLE_SECONDS, data.IdleSeconds.ToString()),
                new QueryData(IS_ENTRY_CREATED, data.IsEntryCreated.ToString()),
                new QueryData(NAME, data.Name),
                new QueryData(START_TIME,
                    data.Start!.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                new QueryData(TOTAL_TIME, data.TotalTime.ToString()),
                new QueryData(URL, data.Url));
        }

        /// <summary>
        /// Changes only the timing, flag and Url columns of the row with the item's Id;
        /// Description, Name and Icon keep their stored values. Start and End must be set, as for
        /// insert.
        /// </summary>
        protected override UpdateQuery CreateUpdateQuery(TrackingItem data) =>
            new UpdateQuery(
                new List<QueryData>
                {
                    new QueryData(END_TIME,
                        data.End!.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                    new QueryData(IDLE_SECONDS, data.IdleSeconds.ToString()),
                    new QueryData(IS_ENTRY_CREATED, data.IsEntryCreated.ToString()),
                    new QueryData(START_TIME,
                        data.Start!.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                    new QueryData(TOTAL_TIME, data.TotalTime.ToString()),
                    new QueryData(URL, data.Url)
                },
                new List<QueryData>
                {
                    new QueryData("Id", data.id)
                });

        /// <summary>
        /// The schema upgrade consists only of the date-format migration.
        /// </summary>
        protected override void UpdateTableToLatestVersion()
        {
            MigrateDateFormat();
        }

        /// <summary>
        /// Returns true only when the row with the smallest StartTime text holds a start that does
        /// not parse in the year-first form; an empty table returns false. Runs under the shared
        /// database lock on its own unpooled connection, and any error is logged and then rethrown.
        /// </summary>
        private bool NeedDateFormatMigrating()
        {
            using var lockScope = _dbLockObject.EnterScope();
            using SqliteConnection dbConn = new SqliteConnection("Data Source=" + _databasePath + ";Pooling=False");
            try
            {
                // There can be more TrackingItems that don't follow format. They are only on current day.
                // So it is enough to just check one first date to know whether items were not created in old version.
                var query = $"SELECT * FROM {TableName} ORDER BY {START_TIME} LIMIT 1";
                using var command = new SqliteCommand(query, dbConn);
                dbConn.Open();
                using var reader = command.ExecuteReader();
                
                while (reader.Read())
                {
                    // The loop body returns on the first row, so at most one row is examined;
                    // ordinal 7 is StartTime.
                    return !DateTime.TryParseExact(reader.GetString(7), "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
                }
                
                return false;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, "NeedsMigrating failed");
                throw;
            } finally {
                dbConn?.Dispose();
            }
        }

        private void MigrateDateFormat()
        {
            // Both updates are skipped when the earliest start is already in the new form or the
            // table is empty.
            if (!NeedDateFormatMigrating()) {
                return;
            }

            // Start and End are converted in two separate statements; each skips values that are
            // null, empty, of another length or already in the 19-char year-first form, so rows
            // saved in the new form keep their dates.
            Update(new CustomQuery(string.Format(UPDATE_AT_DATE_FORMAT_QUERY, TableName, START_TIME)));
            Update(new CustomQuery(string.Format(UPDATE_AT_DATE_FORMAT_QUERY, TableName, END_TIME)));
        }
    }
}
