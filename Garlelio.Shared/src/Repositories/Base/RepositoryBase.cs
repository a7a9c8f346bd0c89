/*
 * Base for SQLite repositories that store one entity type per table. Subclasses supply the table
 * name, the create-table query, row mapping, and delete, insert and update queries. The
 * constructor creates the table and records each column's declared type. PrepareDBQuery copies
 * that type onto every QueryData, so values are quoted by column type when the SQL text is built.
 * Synchronous operations hold a shared lock and open a fresh unpooled connection per call, and
 * public operations log errors and rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Repositories.Queries;
using Garlelio.Shared.Repositories.Queries.Base;
using Garlelio.Shared.Repositories.Base;
using Microsoft.Data.Sqlite;

namespace Garlelio.Shared.Repositories.Base
{
    public abstract class RepositoryBase<T> : IOldRepository<T>
    {
        /// <summary>
        /// The field is static in a generic class, so each entity type T has its own lock;
        /// repositories of different T do not block each other.
        /// </summary>
        protected static readonly Lock _dbLockObject = new();
        protected readonly string _databasePath;

        /// <summary>
        /// CreateTable reads the abstract CreateTableQuery and TableName before the derived
        /// constructor body has run, so those members must not rely on state set in that body.
        /// </summary>
        protected RepositoryBase(string databasePath)
        {
            _databasePath = databasePath;
            CreateTable();
        }

        /// <summary>
        /// Maps column name to declared type and is filled by CreateTable; while it is empty,
        /// PrepareDBQuery skips type lookup and column validation.
        /// </summary>
        public Dictionary<string, string> ColumnNamesAndTypesDictionary { get; private set; } = new();

        public abstract string TableName { get; }
        protected abstract DBQueryBase CreateTableQuery { get; }

        /// <summary>
        /// Runs after the create query on every construction; override it to bring an existing
        /// table up to date.
        /// </summary>
        protected virtual void UpdateTableToLatestVersion()
        {
        }

        public void CreateTable()
        {
            try
            {
                var createTableQuery = CreateTableQuery;
                // The dictionary is rebuilt only when the query lists columns; a duplicate column
                // name makes Add throw, which is logged and rethrown.
                if (createTableQuery != null && createTableQuery.QueryDataList != null)
                {
                    ColumnNamesAndTypesDictionary = new Dictionary<string, string>();
                    foreach (var queryData in createTableQuery.QueryDataList)
                    {
                        ColumnNamesAndTypesDictionary.Add(queryData.ColumnName, queryData.Type);
                    }
                }
                // This statement runs before UpdateTableToLatestVersion, so an override can rely
                // on the table existing.
                ExecuteQuery(createTableQuery);
                UpdateTableToLatestVersion();
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "CreateTable failed");
                throw;
            }
        }
        
        public bool Delete(T data)
        {
            return Delete(CreateDeleteQuery(data));
        }

        public bool Delete(DBQueryBase query)
        {
            try
            {
                // CustomQuery is accepted as well, so callers can supply their own statement; the
                // check sits inside the try, so a rejection is logged too.
                if (!(query is DeleteQuery || query is CustomQuery))
                {
                    throw new InvalidOperationException("Passed query type must be either DeleteQuery or CustomQuery");
                }

                // Returns true when at least one row was affected.
                return ExecuteQuery(query) > 0;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "Delete failed");
                throw;
            }
        }
        
        public void DeleteAll()
        {
            // The query has no conditions, so GetWhereClause adds no WHERE clause.
            var query = new DeleteQuery(null);
            Delete(query);
        }
        
        public void DropTable()
        {
            try
            {
                var query = new DropTableQuery(null);
                ExecuteQuery(query);
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "DropTable failed");
                throw;
            }
        }
        
        public List<T> Get(DBQueryBase query)
        {
            // The lock is taken before the type check and held while every row is read and mapped.
            using var lockScope = _dbLockObject.EnterScope();
            // A wrong query type is rejected here without logging, because the check sits outside
            // the try.
            if (!(query is SelectQuery || query is CustomQuery))
            {
                throw new InvalidOperationException("Passed query type must be either SelectQuery or CustomQuery");
            }
            // With pooling disabled, disposing the connection really closes it, so the database
            // file is released between calls.
            using var connection = new SqliteConnection($"Data Source={_databasePath};Pooling=False");
            try
            {
                var result = new List<T>();
                // PrepareDBQuery resolves column types and builds the SQL text before the command
                // is created.
                using var command = new SqliteCommand(PrepareDBQuery(query).SqlCommandText, connection);
                connection.Open();
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Each row is mapped by the subclass; an exception during mapping discards the
                    // partial list.
                    result.Add(CreateDataFromReader(reader));
                }
                return result;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "Get failed");
                throw;
            }
            finally
            {
                connection?.Dispose();
            }
        }
        
        public List<T> GetAll()
        {
            // The query has no conditions, so every row is returned.
            var query = new SelectQuery("*");
            return Get(query);
        }
        
        public void Insert(T data)
        {
            Insert(CreateInsertQuery(data));
        }

        public void Insert(DBQueryBase query)
        {
            try
            {
                if (!(query is InsertQuery || query is CustomQuery))
                {
                    throw new InvalidOperationException("Passed query type must be either InsertQuery or CustomQuery");
                }

                ExecuteQuery(query);
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "Insert failed");
                throw;
            }
        }

        public bool IsTableEmpty()
        {
            try
            {
                // RowsCount logs its own failures, so an error here is logged twice.
                return RowsCount() == 0;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "IsTableEmpty failed");
                throw;
            }
        }
        
        public int RowsCount()
        {
            // This takes the same lock as the other synchronous operations, so a count never
            // overlaps a write for the same T.
            using var lockScope = _dbLockObject.EnterScope();
            using var connection = new SqliteConnection($"Data Source={_databasePath};Pooling=False");
            try
            {
                using var command = new SqliteCommand($"SELECT count(*) FROM {TableName}", connection);
                connection.Open();
                // count(*) comes back as a 64-bit integer; Convert.ToInt32 throws
                // OverflowException above int.MaxValue.
                return Convert.ToInt32(command.ExecuteScalar());
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "RowsCount failed");
                throw;
            }
            finally
            {
                connection?.Dispose();
            }
        }

        public void Update(DBQueryBase query)
        {
            try
            {
                if (!(query is UpdateQuery || query is CustomQuery))
                {
                    // CustomQuery is accepted as well, and a rejection is logged like any other
                    // failure.
                    throw new InvalidOperationException("Passed query type must be either UpdateQuery or CustomQuery");
                }

                ExecuteQuery(query);
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "Update failed");
                throw;
            }
        }

        public void Update(T data)
        {
            Update(CreateUpdateQuery(data));
        }

        public bool IdExists(string id)
        {
            // "Id" must be a key of the column dictionary when that dictionary is non-empty; the
            // match is case-sensitive, otherwise PrepareDBQuery throws.
            var queryData = new QueryData("Id", id);
            var query = new SelectQuery("1", queryData);
            // ExecuteScalar returns null when no row matches, and Convert.ToInt32 turns null into
            // 0, so a missing id gives false.
            return ExecuteScalarQuery(query) > 0;
        }

        protected abstract T CreateDataFromReader(SqliteDataReader reader);
        protected abstract DeleteQuery CreateDeleteQuery(T data);
        protected abstract InsertQuery CreateInsertQuery(T data);
        protected abstract UpdateQuery CreateUpdateQuery(T data);

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery. Failures are written to the console
        /// here, and the public callers log them when they rethrow.
        /// </summary>
        protected int ExecuteQuery(DBQueryBase query)
        {
            using var lockScope = _dbLockObject.EnterScope();
            using var connection = new SqliteConnection($"Data Source={_databasePath};Pooling=False");
            try
            {
                using var command = new SqliteCommand(PrepareDBQuery(query).SqlCommandText, connection);
                connection.Open();
                return command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                connection?.Dispose();
            }
        }
        
        /// <summary>
        /// Returns the first column of the first row as an int, with null becoming 0.
        /// </summary>
        protected int ExecuteScalarQuery(DBQueryBase query)
        {
            using var lockScope = _dbLockObject.EnterScope();
            using var connection = new SqliteConnection($"Data Source={_databasePath};Pooling=False");
            try
            {
                using var command = new SqliteCommand(PrepareDBQuery(query).SqlCommandText, connection);
                connection.Open();
                return Convert.ToInt32(command.ExecuteScalar());
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                connection?.Dispose();
            }
        }
        
        /// <summary>
        /// Unlike the synchronous helpers, this method takes no lock and leaves connection pooling
        /// at its default.
        /// </summary>
        protected async Task<int> ExecuteQueryAsync(DBQueryBase query)
        {
            using var connection = new SqliteConnection($"Data Source={_databasePath}");
            try
            {
                using var command = new SqliteCommand(PrepareDBQuery(query).SqlCommandText, connection);
                connection.Open();
                return await command.ExecuteNonQueryAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                connection?.Dispose();
            }
        }

        /// <summary>
        /// Overwrites the Type of each passed QueryData with the column's declared type, changing
        /// those objects in place. It then has the query build its text using this repository's
        /// TableName. Null items are skipped, and an unknown column throws before any SQL is built.
        /// </summary>
        protected TQueryType PrepareDBQuery<TQueryType>(TQueryType dbQuery) where TQueryType : DBQueryBase
        {
            // When no columns are known, types stay as the caller supplied them and no column is
            // validated.
            if (dbQuery?.QueryDataList != null && ColumnNamesAndTypesDictionary != null && ColumnNamesAndTypesDictionary.Count > 0)
            {
                foreach (var queryData in dbQuery.QueryDataList)
                {
                    if (queryData != null)
                    {
                        if (ColumnNamesAndTypesDictionary.ContainsKey(queryData.ColumnName))
                        {
                            queryData.Type = ColumnNamesAndTypesDictionary[queryData.ColumnName];
                        }
                        else
                        {
                            throw new Exception($"Table {TableName} doesn't contain column with name {queryData.ColumnName}");
                        }
                    }
                }
            }
            
            // A null query passes through and null is returned.
            dbQuery?.CreateSqlCommandText(this);
            return dbQuery;
        }
    }
}
