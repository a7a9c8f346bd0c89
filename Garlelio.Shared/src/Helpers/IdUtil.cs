using System.Collections;
using System.Reflection;

namespace Garlelio.Shared.Helpers;

public static class IdUtil
{
    public static string GenerateId()
    {
        return StringUtil.RandomString(24);
    }

    public static string GenerateIdForNewOfflineEntry()
    {
        // we add this prefix so that backend can detect ids of new offline entries and validate them accordingly (e.g. check if some other new entries use the same id)
        return "new_" + StringUtil.RandomString(24);
    }

    /// <summary>
    /// Walks the graph depth-first with no visited set, so the graph must be acyclic; a back
    /// reference recurses until the stack overflows.
    /// </summary>
    public static void AssignMissingIds(object? obj)
    {
        if (obj is null) { return; }

        var type = obj.GetType();

        // Strings are IEnumerable<char>, so they are excluded; a collection's items are walked,
        // its own properties are not.
        if (obj is IEnumerable enumerable && obj is not string)
        {
            foreach (var item in enumerable)
            {
                AssignMissingIds(item);
            }
            return;
        }

        if (type.IsPrimitive || type == typeof(string) || type.IsEnum) { return; }

        // Matches only a property named exactly "id"; "Id" is not found.
        var idProp = type.GetProperty("id");
        if (idProp is not null &&
            idProp.PropertyType == typeof(string) &&
            idProp.CanRead &&
            idProp.CanWrite &&
            string.IsNullOrWhiteSpace((string?)idProp.GetValue(obj)))
        {
            idProp.SetValue(obj, GenerateId());
        }

        foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (prop.CanRead && prop.CanWrite && prop.PropertyType != typeof(string))
            {
                AssignMissingIds(prop.GetValue(obj));
            }
        }
    }


}
