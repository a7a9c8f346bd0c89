// Stand-in for EFCore.BulkExtensions (not served here): the two calls the project makes,
// BulkInsertOrUpdate and BulkInsertOrUpdateAsync, as an upsert by primary key through EF itself.
using Microsoft.EntityFrameworkCore;

namespace EFCore.BulkExtensions;

public static class DbContextBulkExtensions
{
    /// <summary>
    /// Inserts each entity whose primary key is not stored yet and overwrites the stored values of
    /// the others, then saves, as the package writes at once.
    /// </summary>
    public static void BulkInsertOrUpdate<T>(this DbContext context, IEnumerable<T> entities) where T : class
    {
        Upsert(context, entities);
        context.SaveChanges();
    }

    public static async Task BulkInsertOrUpdateAsync<T>(this DbContext context, IEnumerable<T> entities, CancellationToken cancellationToken = default) where T : class
    {
        Upsert(context, entities);
        await context.SaveChangesAsync(cancellationToken);
    }

    private static void Upsert<T>(DbContext context, IEnumerable<T> entities) where T : class
    {
        var key = context.Model.FindEntityType(typeof(T))?.FindPrimaryKey()
                  ?? throw new InvalidOperationException($"{typeof(T).Name} has no primary key to upsert by.");
        var set = context.Set<T>();

        foreach (var entity in entities)
        {
            var keyValues = key.Properties.Select(p => p.PropertyInfo?.GetValue(entity) ?? p.FieldInfo?.GetValue(entity)).ToArray();
            var stored = set.Find(keyValues);

            if (stored == null)
                set.Add(entity);
            else if (!ReferenceEquals(stored, entity))
                context.Entry(stored).CurrentValues.SetValues(entity);
        }
    }
}
