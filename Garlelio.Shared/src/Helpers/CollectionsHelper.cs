/*
 * Compares two possibly null collections by delegating to the AreEqual extension, optionally using
 * a caller-supplied element comparer.
 */
namespace Garlelio.Shared.Helpers;

using Garlelio.Shared.Extensions;
using System;
using System.Collections.Generic;

public static class CollectionsHelper
{
  /// <summary>
  /// Returns true if the 2 collections provided are equal
  /// </summary>
  public static bool AreCollectionsEqual<T>(ICollection<T>? collection1, ICollection<T>? collection2, Func<T, T, bool>? elementsEqualityCheck = null)
  {
    if (collection1 is not null)
    {
      return collection1.AreEqual(collection2, elementsEqualityCheck);
    }

    // Two null collections count as equal. In every other case AreEqual is called on a non-null
    // collection, never on a null receiver.
    if (collection2 is null)
    {
      return true;
    }

    return collection2.AreEqual(collection1, elementsEqualityCheck);
  }
}
