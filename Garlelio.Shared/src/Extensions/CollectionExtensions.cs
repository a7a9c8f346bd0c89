/*
 * Extension helpers for collections and lists: an order-insensitive equality check, an in-place
 * random shuffle, index lookups by predicate, and adds that skip elements already present. The
 * methods are independent and keep no shared state, and each works directly on the collection
 * passed in.
 */
using System.Buffers;

namespace Garlelio.Shared.Extensions;

public static class CollectionExtensions
{
    public static bool AreEqual<T>(this ICollection<T>? originalCollection, ICollection<T>? collectionToCompare, Func<T, T, bool>? elementsEqualityCheck = null)
    {
        try
        {
            // A null collection counts as size zero, so null compared with an empty collection
            // passes this check and the method returns true.
            if ((originalCollection?.Count ?? 0) != (collectionToCompare?.Count ?? 0))
            {
                return false;
            }

            // The default check treats two default values as equal and otherwise calls Equals on
            // whichever side is non-default. An Equals that throws counts as unequal.
            elementsEqualityCheck ??= (el1, el2) =>
            {
                try
                {
                    if (!EqualityComparer<T>.Default.Equals(el1, default))
                    {
                        return el1.Equals(el2);
                    }

                    if (!EqualityComparer<T>.Default.Equals(el2, default))
                    {
                        return el2.Equals(el1);
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            };

            // Each original element only needs some match anywhere in the other collection, so
            // order is ignored and duplicates are not counted. For example, {1,1,2} against
            // {1,2,2} returns true.
            for (var i = 0; i < originalCollection?.Count; i++)
            {
                if (!collectionToCompare.Any(x => elementsEqualityCheck(x, originalCollection.ElementAt(i))))
                {
                    return false;
                }
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    public static void Shuffle<T>(this IList<T>? list)
    {
        if (list == null || list.Count == 0)
        {
            return;
        }

        var n = list.Count;
        var rnd = new Random();

        // This is a Fisher–Yates shuffle: each pass swaps slot n with a random index from 0 to n.
        // For three items, n becomes 2 with k drawn from 0..2, then n becomes 1 with k drawn from
        // 0..1.
        while (n > 1)
        {
            n--;
            var k = rnd.Next(n + 1);
            var value = list[k];

            list[k] = list[n];
            list[n] = value;
        }
    }

    public static List<int> GetIndexes<T>(this IList<T> list, Predicate<T> predicate)
    {
        var result = new List<int>();

        for (var i = 0; i < list.Count; i++)
        {
            if (predicate(list[i]))
            {
                result.Add(i);
            }
        }

        return result;
    }

    public static int GetFirstIndexOf<T>(this IList<T> list, Predicate<T> predicate)
    {
        if (list == null || list.Count <= 0)
        {
            // The method returns -1 for a null or empty list, and also when nothing matches.
            return -1;
        }

        for (var i = 0; i < list.Count; i++)
        {
            if (predicate(list[i]))
            {
                return i;
            }
        }

        return -1;
    }

    public static bool AddIfNotExists<T>(this IList<T?> list, T? element, Func<T, T, bool>? customComparationFunc = null)
    {
        if (element == null)
        {
            return false;
        }

        // Without a custom function, null entries in the list never match. A custom function
        // receives the new element first and the list entry second.
        if (!list.Any(x => customComparationFunc == null ? x != null && x.Equals(element) : customComparationFunc(element, x)))
        {
            list?.Add(element);
            return true;
        }

        return false;
    }
    
    public static void AddRangeIfNotExists<T>(this IList<T?> list, IList<T?>? elements, Func<T, T, bool>? customComparationFunc = null)
    {
        if (elements == null || elements.Count <= 0 || list == null)
        {
            return;
        }

        for(var i = 0; i < elements.Count; i++)
        {
            if (elements[i] == null)
            {
                continue;
            }

            // The list is searched again after each add, so repeats inside elements are added only
            // once. For example, list [1] with elements [2,2,1] ends as [1,2].
            if (!list.Any(x => customComparationFunc == null ? (x != null && x.Equals(elements[i])) : customComparationFunc(elements[i]!, x)) && list != null)
            {
                list.Add(elements[i]);
            }
        }
    }
}
