/*
 * Event data carrying a collection's new contents together with the items just added. Both are
 * stored as given, and their private setters leave only the constructor to assign them.
 */
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.EventArguments
{
    public class EnumerableChangedEventArgs<T> : EventArgs
    {
        public EnumerableChangedEventArgs(IEnumerable<T> newList, IEnumerable<T> addedItems)
        {
            NewList = newList;
            AddedItems = addedItems;
        }

        public IEnumerable<T> NewList { get; private set; }
        public IEnumerable<T> AddedItems { get; private set; }
    }
}
