using Microsoft.Data.Sqlite;

namespace Garlelio.Shared.Helpers;

/// <summary>
/// Adding of columns to a table in the database is done via a static field that is used as an object for lock inside the of lock statement.
/// This is done so because some methods can be called without a valid instance of the DBHelper.
/// </summary>
public static class DbHelper
{
    /// <summary>
    /// One lock for every database path and every helper below, so schema changes made from this
    /// process run one at a time; it does not coordinate with other processes opening the same
    /// file.
    /// </summary>
    private static readonly object _dbLockObject = new object();

    /// <summary>
    /// Checks if a column with the specified name has been added to a table with the specified name.
    /// </summary>
    /// <param name="databasePath"></param>
    /// <param name="tableName"></param>
    /// <param name="columnName"></param>
    public static bool ColumnExists(string databasePath, string tableName, string columnName)
    {
        try
        {
            lock (_dbLockObject)
            {
                // Pooling is off so disposing the connection really closes the file instead of
                // leaving it open in the pool.
                using var connection = new SqliteConnection($"Data Source={databasePath};Pooling=False");
                using var command = new SqliteCommand("SELECT COUNT(*) AS CNTREC FROM pragma_table_info(@tableName) WHERE name=@columnName", connection);
                command.Parameters.AddWithValue("@tableName", tableName);
                command.Parameters.AddWithValue("@columnName", columnName);
                connection.Open();
                var result = command.ExecuteScalar();

                return result is long count && count > 0 || result is int intCount && intCount > 0;
            }
        }
        catch (Exception)
        {
            // Any failure reads as "no such column": AddColumnIfNotExists then tries the ALTER
            // anyway, while rename and drop return false.
            return false;
        }
    }

    /// <summary>
    /// Adds a column with the specified name and type to table with the specified name if such a column does not exist.
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="columnName"></param>
    /// <param name="columnType"></param>
    public static bool AddColumnIfNotExists(string databasePath, string tableName, string columnName, string columnType)
    {
        // The check takes and releases the lock before the ALTER takes it again; if the column
        // appears in between, the ALTER fails and false is returned.
        if (ColumnExists(databasePath, tableName, columnName)) { return false; }

        try
        {
            lock (_dbLockObject)
            {
                using var connection = new SqliteConnection($"Data Source={databasePath};Pooling=False");
                // Identifiers cannot be bound as parameters, so they are quoted; columnType goes
                // in verbatim and must be a valid SQLite column definition such as "INTEGER
                // DEFAULT 0".
                using var command = new SqliteCommand($"ALTER TABLE {QuoteIdentifier(tableName)} ADD {QuoteIdentifier(columnName)} {columnType}", connection);
                connection.Open();
                command.ExecuteNonQuery();
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Renames a column with the specified name and type to another name if such a column exists and the new name does not exist.
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="oldColumnName"></param>
    /// <param name="newColumnName"></param>
    public static bool RenameColumnIfExists(string databasePath, string tableName, string oldColumnName, string newColumnName)
    {
        // newColumnName is not checked here; if it already exists SQLite rejects the rename and
        // the catch returns false.
        if (!ColumnExists(databasePath, tableName, oldColumnName)) { return false; }

        try
        {
            lock (_dbLockObject)
            {
                using var connection = new SqliteConnection($"Data Source={databasePath};Pooling=False");
                using var command = new SqliteCommand($"ALTER TABLE {QuoteIdentifier(tableName)} RENAME COLUMN {QuoteIdentifier(oldColumnName)} TO {QuoteIdentifier(newColumnName)}", connection);
                connection.Open();
                command.ExecuteNonQuery();
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Deletes a column with the specified name if such a column exists.
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="columnName"></param>
    public static bool DropColumnIfExists(string databasePath, string tableName, string columnName)
    {
        if (!ColumnExists(databasePath, tableName, columnName)) { return false; }

        try
        {
            lock (_dbLockObject)
            {
                using var connection = new SqliteConnection($"Data Source={databasePath};Pooling=False");
                // SQLite refuses to drop a column that is, for example, indexed or part of a key;
                // that error also ends in false.
                using var command = new SqliteCommand($"ALTER TABLE {QuoteIdentifier(tableName)} DROP COLUMN {QuoteIdentifier(columnName)}", connection);
                connection.Open();
                command.ExecuteNonQuery();
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Probes by preparing a one-row SELECT: an empty table still counts as existing, while any
    /// error, not only a missing table, gives false.
    /// </summary>
    public static bool TableExists(string databasePath, string tableName)
    {
        try
        {
            lock (_dbLockObject)
            {
                using var connection = new SqliteConnection($"Data Source={databasePath};Pooling=False");
                using var command = new SqliteCommand("SELECT * FROM " + QuoteIdentifier(tableName) + " LIMIT 1", connection);
                connection.Open();
                command.ExecuteNonQuery();
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Deletes a table with the specified name.
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public static void DropTableIfExists(string databasePath, string tableName)
    {
        try
        {
            if (!TableExists(databasePath, tableName)) { return; }

            lock (_dbLockObject)
            {
                using var connection = new SqliteConnection($"Data Source={databasePath};Pooling=False");
                using var command = new SqliteCommand($"DROP TABLE {QuoteIdentifier(tableName)}", connection);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
        catch (Exception)
        {
            return;
        }
    }

    public static TResult ReadSafe<TResult>(Func<TResult> readValue, TResult defaultValue) //note that you have to pass in the lambda otherwise it will be executed too early and may throw
    {
        try
        {
            return readValue();
        }
        catch
        {
            return defaultValue;
        }
    }

    private static string QuoteIdentifier(string? identifier)
    {
        // Embedded double quotes are doubled, so a"b becomes "a""b" and stays one identifier.
        return "\"" + (identifier ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
}
