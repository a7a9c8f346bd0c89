/*
 * Sorts TrackingItem objects by their Idle percentage text for a non-generic sort, with the sort
 * direction fixed when the comparer is constructed.
 */
using Garlelio.Shared.Model;
using System;
using System.Collections;
using System.ComponentModel;

namespace Garlelio.Shared.Comparers
{
    public class TrackingItemIdleComparer : IComparer
    {
        ListSortDirection currentDirection;

        public TrackingItemIdleComparer(ListSortDirection currentDirection)
        {
            this.currentDirection = currentDirection;
        }

        public int Compare(Object x, Object y)
        {
            if (x is TrackingItem group && y is TrackingItem groupTwo)
            {
                // Trailing percent signs are stripped and both values are parsed with the current
                // culture. If either side is not a TrackingItem or fails to parse, 0 is returned
                // and the pair counts as equal.
                if (double.TryParse(group.Idle.TrimEnd('%'), out double valueOne) && double.TryParse(groupTwo.Idle.TrimEnd('%'), out double valueTwo))
                {
                    // Any direction other than Descending compares y to x, so under Ascending
                    // "75%" sorts before "20%".
                    if (currentDirection != ListSortDirection.Descending)
                    {
                        return valueTwo.CompareTo(valueOne);
                    }

                    return valueOne.CompareTo(valueTwo);
                }
            }

            return 0;
        }
    }
}
