/*
 * Stores the boot configuration record (BootData: endpoints, frontend, API and socket URLs,
 * datacenter, version, self-hosted flag and two account URLs) in a SQLite table named Boot.
 * RepositoryBase gets the table definition, a mapping from reader rows by fixed ordinal, and
 * insert and delete queries, while building an update from a BootData throws. The delete matches a
 * row on all twelve columns. Reading turns NULL account columns into "", and the migration fills
 * those columns with "" so stored rows and read-back objects agree.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.Interfaces;
using Garlelio.Shared.Repositories.Queries;
using Garlelio.Shared.Repositories.Queries.Base;
using Microsoft.Data.Sqlite;
using System;

namespace Garlelio.Shared.Repositories
{
    /// <summary>
    /// Keeps boot configuration as rows of the Boot table through the hooks RepositoryBase calls to
    /// create, read, insert, delete and migrate it.
    /// </summary>
    public class BootRepository : RepositoryBase<BootData>, IBootRepository
    {
        /// <summary>
        /// These are the column names for every query and for the migration, and they are kept
        /// private to this class.
        /// </summary>
        private const string ENDPOINT = "Endpoint";
        private const string FRONTEND_BASE_URL = "FrontendBaseUrl";
        private const string FRONTEND_URL = "FrontendUrl";
        private const string SCREENSHOTS_ENDPOINT = "ScreenShotsEndpoint";
        private const string SELF_HOSTED = "SelfHosted";
        private const string TARGET_DATACENTER = "TargetDatacenter";
        private const string VERSION = "Version";
        private const string WRITE_ENDPOINT = "WriteEndpoint";
        private const string API_URL = "ApiUrl";
        private const string SOCKET_URL = "SocketUrl";
        private const string CAKE_ACCOUNT_WEB_URL = "CakeAccountWebUrl";
        private const string CAKE_ACCOUNT_API_ENDPOINT = "CakeAccountApiEndpoint";


        public BootRepository(string databasePath) : base(databasePath) { }

        public override string TableName => "Boot";

        /// <summary>
        /// Declaration order sets the reader's ordinals: ENDPOINT is 0 and
        /// CAKE_ACCOUNT_API_ENDPOINT is 11. Because the two account columns come last, they have
        /// the same positions whether the table was created with them or the migration appended
        /// them.
        /// </summary>
        protected override DBQueryBase CreateTableQuery => new CreateTableQuery(
            DbKeyWords.IF_NOT_EXISTS,
            new QueryData(ENDPOINT, type: DbDataTypes.NVARCHAR100),
            new QueryData(FRONTEND_BASE_URL, type: DbDataTypes.NVARCHAR70),
            new QueryData(FRONTEND_URL, type: DbDataTypes.NVARCHAR70),
            new QueryData(SCREENSHOTS_ENDPOINT, type: DbDataTypes.NVARCHAR70),
            new QueryData(SELF_HOSTED, type: DbDataTypes.BOOLEAN),
            new QueryData(TARGET_DATACENTER, type: DbDataTypes.NVARCHAR70),
            new QueryData(VERSION, type: DbDataTypes.NVARCHAR50),
            new QueryData(WRITE_ENDPOINT, type: DbDataTypes.NVARCHAR50),
            new QueryData(API_URL, type: DbDataTypes.NVARCHAR70),
            new QueryData(SOCKET_URL, type: DbDataTypes.NVARCHAR70),
            new QueryData(CAKE_ACCOUNT_WEB_URL, type: DbDataTypes.NVARCHAR150),
            new QueryData(CAKE_ACCOUNT_API_ENDPOINT, type: DbDataTypes.NVARCHAR150)
            );

        /// <summary>
        /// Reads columns in CreateTableQuery order. Only the account columns, 10 and 11, are
        /// checked for NULL and mapped to "". The other string columns are read with GetString
        /// directly, so they are expected to hold values.
        /// </summary>
        protected override BootData CreateDataFromReader(SqliteDataReader reader) => new()
        {
            endpoint = reader.GetString(0),
            frontendBaseUrl = reader.GetString(1),
            frontendUrl = reader.GetString(2),
            screenShotsEndpoint = reader.GetString(3),
            selfHosted = reader.GetBoolean(4),
            targetDatacenter = reader.GetString(5),
            version = reader.GetString(6),
            writeEndpoint = reader.GetString(7),
            ApiUrl = reader.GetString(8),
            SocketUrl = reader.GetString(9),
            cakeAccountWebUrl = reader.IsDBNull(10) ? "" : reader.GetString(10),
            cakeAccountApiEndpoint = reader.IsDBNull(11) ? "" : reader.GetString(11)
        };

        /// <summary>
        /// Matches on every column, so only a row whose stored values all equal these is removed. A
        /// row with NULL account columns reads back as "", which is why the upgrade stores "" in
        /// them.
        /// </summary>
        protected override DeleteQuery CreateDeleteQuery(BootData data) => new(
                    tableRows: "*",
                    new QueryData(ENDPOINT, data.endpoint),
                    new QueryData(FRONTEND_BASE_URL, data.frontendBaseUrl),
                    new QueryData(FRONTEND_URL, data.frontendUrl),
                    new QueryData(SCREENSHOTS_ENDPOINT, data.screenShotsEndpoint),
                    new QueryData(SELF_HOSTED, data.selfHosted.ToString()),
                    new QueryData(TARGET_DATACENTER, data.targetDatacenter),
                    new QueryData(VERSION, data.version),
                    new QueryData(WRITE_ENDPOINT, data.writeEndpoint),
                    new QueryData(API_URL, data.ApiUrl),
                    new QueryData(SOCKET_URL, data.SocketUrl),
                    new QueryData(CAKE_ACCOUNT_WEB_URL, data.cakeAccountWebUrl),
                    new QueryData(CAKE_ACCOUNT_API_ENDPOINT, data.cakeAccountApiEndpoint)
                    );

        /// <summary>
        /// Writes the same twelve columns that the delete matches, with SelfHosted as "True" or
        /// "False" text. A delete built from the same object therefore compares the same strings
        /// that were stored.
        /// </summary>
        protected override InsertQuery CreateInsertQuery(BootData data) => new(
                    null,
                    new QueryData(ENDPOINT, data.endpoint),
                    new QueryData(FRONTEND_BASE_URL, data.frontendBaseUrl),
                    new QueryData(FRONTEND_URL, data.frontendUrl),
                    new QueryData(SCREENSHOTS_ENDPOINT, data.screenShotsEndpoint),
                    new QueryData(SELF_HOSTED, data.selfHosted.ToString()),
                    new QueryData(TARGET_DATACENTER, data.targetDatacenter),
                    new QueryData(VERSION, data.version),
                    new QueryData(WRITE_ENDPOINT, data.writeEndpoint),
                    new QueryData(API_URL, data.ApiUrl),
                    new QueryData(SOCKET_URL, data.SocketUrl),
                    new QueryData(CAKE_ACCOUNT_WEB_URL, data.cakeAccountWebUrl),
                    new QueryData(CAKE_ACCOUNT_API_ENDPOINT, data.cakeAccountApiEndpoint)
                    );

        /// <summary>
        /// Only the two account columns have ever been added after creation. Each call is a no-op
        /// when the column already exists. Rows stored before that hold NULL there; it is set to "",
        /// the value such a row reads back as, so a delete built from a read row matches them.
        /// </summary>
        protected override void UpdateTableToLatestVersion()
        {

            DbHelper.AddColumnIfNotExists(_databasePath, TableName, CAKE_ACCOUNT_WEB_URL, DbDataTypes.NVARCHAR150);
            DbHelper.AddColumnIfNotExists(_databasePath, TableName,  CAKE_ACCOUNT_API_ENDPOINT, DbDataTypes.NVARCHAR150);
            // These statements run only after both columns exist, because they refer to them. The
            // IS NULL filter touches only rows not yet filled, so repeating the migration leaves
            // the table unchanged.
            Update(new CustomQuery($"UPDATE {TableName} SET {CAKE_ACCOUNT_WEB_URL} = '' WHERE {CAKE_ACCOUNT_WEB_URL} IS NULL"));
            Update(new CustomQuery($"UPDATE {TableName} SET {CAKE_ACCOUNT_API_ENDPOINT} = '' WHERE {CAKE_ACCOUNT_API_ENDPOINT} IS NULL"));
        }

        /// <summary>
        /// Building an update from a BootData object always throws NotSupportedException, so the
        /// object-based update path cannot be used for this table.
        /// </summary>
        protected override UpdateQuery CreateUpdateQuery(BootData data) => throw new NotSupportedException();
    }
}
