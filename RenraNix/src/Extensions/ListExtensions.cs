/*
 * Lookup, counting and editing helpers over WPF item and element collections and plain sequences.
 * Lookups return null or -1 instead of throwing when nothing matches, and GetElementAtSafe turns
 * any error into null. ItemsCount uses a stored count where the type offers one, and GetItemWithId
 * finds models by id.
 */
using Garlelio.Shared.Model.Base;
using RenraNix.Helpers;
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using Garlelio.Shared.Model;
using System.Windows;

namespace RenraNix.Extensions;

public static class ListExtensions
{
    /// <summary>
    /// A null filter returns the sequence unchanged. Otherwise filtering is deferred until the
    /// result is enumerated.
    /// </summary>
    public static IEnumerable<T> FilterEnumerable<T>(this IEnumerable<T> enumerable, Predicate<T> filter)
    {
        if (filter is null)
        {
            return enumerable;
        }

        return enumerable.Where(x => filter(x));
    }

    /// <summary>
    /// Adds one SortDescription per name, in order, so the first name is the primary sort key.
    /// Direction stays at its default, Ascending, and existing descriptions are kept.
    /// </summary>
    public static void SetupSortDescriptions(this ListCollectionView listCollectionView, params string[] propertyNames)
    {
        foreach (var item in propertyNames)
        {
            listCollectionView.SortDescriptions.Add(new SortDescription() { PropertyName = item });
        }
    }

    /// <summary>
    /// Any exception from GetItemAt, such as an index out of range, yields null. Null can therefore
    /// mean either a null item or a failed lookup.
    /// </summary>
    public static object? GetElementAtSafe(this ListCollectionView listCollectionView, int index)
    {
        try
        {
            return listCollectionView.GetItemAt(index);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Null means no match, or a matching item that is itself null.
    /// </summary>
    public static object? GetFirstItemOrNull(this ItemCollection itemCollection, Predicate<object> predicate)
    {
        for (var i = 0; i < itemCollection.Count; ++i)
        {
            if (predicate(itemCollection[i]))
            {
                return itemCollection[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Items that are not TItem are skipped before the predicate runs. The result is a new list in
    /// collection order.
    /// </summary>
    public static List<TItem> GetAllItems<TItem>(this ItemCollection itemCollection, Predicate<TItem> predicate)
    {
        List<TItem> result = new();

        for (var i = 0; i < itemCollection.Count; ++i)
        {
            if(itemCollection[i] is TItem item)
            {
                if(predicate(item))
                {
                    result.Add(item);
                }
            }
        }

        return result;
    }

    public static int GetFirstIndexOfItem(this ItemCollection itemCollection, Predicate<object> predicate)
    {
        for (var i = 0; i < itemCollection.Count; ++i)
        {
            if (predicate(itemCollection[i]))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Scans from the end, so it returns the highest matching index, or -1 when nothing matches.
    /// </summary>
    public static int GetLastIndexOfItem(this ItemCollection itemCollection, Predicate<object> predicate)
    {
        for (var i = itemCollection.Count - 1; i >= 0; --i)
        {
            if (predicate(itemCollection[i]))
            {
                return i;
            }
        }

        return -1;
    }

    public static void RemoveItemsWhere(this UIElementCollection collection, Predicate<UIElement> predicate)
    {
        // Walking from the end means each removal only shifts elements that were already visited.
        for (var i = collection.Count - 1; i >= 0; --i)
        {
            if(predicate(collection[i]))
            {
                collection.Remove(collection[i]);
            }
        }
    }

    public static bool Contains(this UIElementCollection collection, Predicate<UIElement> predicate)
    {
        for (var i = 0; i < collection.Count; ++i)
        {
            if (predicate(collection[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts through IList or ICollection when possible, otherwise by enumerating. Null counts as
    /// 0.
    /// </summary>
    public static int ItemsCount(this IEnumerable? enumerable)
    {
        if (enumerable is null) return 0;

        if (enumerable is IList list)
        {
            return list.Count;
        }

        if (enumerable is ICollection collection)
        {
            return collection.Count;
        }

        // A ListCollectionView that reaches this branch is counted through its SourceCollection,
        // so items hidden by its filter are still included.
        if(enumerable is ListCollectionView listCollectionView)
        {
            return listCollectionView.SourceCollection.ItemsCount();
        }

        int count = 0;

        foreach (var _ in enumerable)
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Returns the first item that is a T whose id equals the given one, compared ordinally. Other
    /// types are skipped, and null means none was found.
    /// </summary>
    public static T? GetItemWithId<T>(this IEnumerable? enumerable, string id) where T : BaseModel
    {
        if (enumerable is null) return null;
        
        foreach (var item in enumerable)
        {
            if(item is T t && t.id == id)
            {
                return t;
            }
        }

        return null;
    }
}
