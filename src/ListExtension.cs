/*
 * Adds an in-place bubble sort to any non-generic IList, ordering elements by their IComparable
 * implementation.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Peltania.Electronics
{
    public static class ListExtension
    {
        /// <summary>
        /// Each pass moves the largest remaining element up to index j, e.g. [3,1,2] becomes
        /// [1,3,2] and then [1,2,3]. Equal items are never swapped, and elements that are not
        /// IComparable make the cast throw.
        /// </summary>
        public static void Sort(this IList list)
        {
            for (int j = list.Count - 1; j >= 0; j--)
            {
                for (int i = 1; i <= j; i++)
                {
                    var previous = list[i - 1];
                    var current = list[i];

                    if (((IComparable)previous).CompareTo(current) > 0)
                    {
                        list[i - 1] = current;
                        list[i] = previous;
                    }
                }
            }
        }
    }
}
