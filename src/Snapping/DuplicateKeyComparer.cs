using System;
using System.Collections.Generic;

namespace Bedrock.Snapping
{
    /// <summary>
    /// Comparer that never reports equality, so a SortedList accepts duplicate keys. Because
    /// Compare never returns 0, looking up or removing by key will not find an entry.
    /// </summary>
    public class DuplicateKeyComparer<T> : IComparer<T> where T : IComparable
    {
        public int Compare(T x, T y)
        {
            int result = x.CompareTo(y);
            if (result != 0)
                return result;
            else
                return 1; // No equality in SortedList, so return the Inserted one as larger
        }
    }
}
