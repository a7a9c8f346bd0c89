using System;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Extensions;

public static class AppDbContextExtensions
{
    public static int DeleteAllFromTable(this DbContext context, string tableName)
    {
        // Embedded double quotes are doubled so the name stays one quoted identifier, and null
        // becomes an empty name. Returns the number of rows deleted.
        return context.Database.ExecuteSqlRaw("DELETE FROM \"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"");
    }

    public static void MigrateDatabase(this DbContext context)
    {
        // If the projectPickerSpecialFilter column already exists, record AddTaskFilterField
        // as applied so Migrate() does not try to add the column a second time.
        context.MarkTaskFilterFieldAppliedIfColumnExists();
        // This must run after the marking step, or Migrate() would try to add the existing column
        // again.
        context.Database.Migrate();
    }

    // Inserts the history row only when the column exists and AccountSettings has been
    // applied. Otherwise the database is left as-is and Migrate() handles it normally.
    private static void MarkTaskFilterFieldAppliedIfColumnExists(this DbContext context)
    {
        // Any failure, such as a fresh database with no history table yet, is logged and ignored
        // so Migrate() still runs.
        try
        {
            context.Database.ExecuteSqlRaw(
                """
                INSERT INTO "__EFMigrationsHistory" ("MigrationId", "ProductVersion")
                SELECT '20260727104514_AddTaskFilterField', '10.0.12'
                WHERE EXISTS (SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20260525061644_AccountSettings')
                  AND NOT EXISTS (SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20260727104514_AddTaskFilterField')
                  AND EXISTS (SELECT 1 FROM pragma_table_info('UserSettings') WHERE name = 'projectPickerSpecialFilter');
                """);
        }
        catch (Exception ex)
        {
            Shared.Logger.GarlelioLogger.AddInfo($"MarkTaskFilterFieldAppliedIfColumnExists skipped: {ex.Message}");
        }
    }
}
