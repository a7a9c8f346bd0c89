/*
 * Sorts GroupedTrackingItem objects by their Use percentage text for a non-generic sort, with the
 * sort direction fixed when the comparer is constructed.
 */
using Garlelio.Shared.Model;
using System;
using System.Collections;
using System.ComponentModel;

namespace Garlelio.Shared.Comparers
{
    public class GroupTrackingItemUseComparer : IComparer
    {
        ListSortDirection currentDirection;

        public GroupTrackingItemUseComparer(ListSortDirection currentDirection)
        {
            this.currentDirection = currentDirection;
        }

        public int Compare(Object x, Object y)
        {
            if (x is GroupedTrackingItem group && y is GroupedTrackingItem groupTwo)
            {
                // Trailing percent signs are stripped and both values are parsed with the current
                // culture. If either side is not a GroupedTrackingItem or fails to parse, 0 is
                // returned and the pair counts as equal.
                if (double.TryParse(group.Use.TrimEnd('%'), out double valueOne) && double.TryParse(groupTwo.Use.TrimEnd('%'), out double valueTwo))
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
