using System;
using System.Collections;
using System.Collections.Generic;

namespace Peltania.Electronics
{
    public static class ListExtension
    {
        public static void Sort(this IList o)
        {
            for (int j = o.Count - 1; j >= 0; j--)
            {
                for (int i = 1; i <= j; i++)
                {
                    var A = o[i - 1];
                    var B = o[i];

                    if (((IComparable)A).CompareTo(B) > 0)
                    {
                        o[i - 1] = B;
                        o[i] = A;
                    }
                }
            }
        }
    }
}
