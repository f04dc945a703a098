/*
 * Orders read-only lists in descending lexicographic order by comparing right against left,
 * element by element, with the default comparer for T; a null list sorts after any non-null one.
 */
using System;
using System.Collections.Generic;

namespace BRARETEC.Core.Comparer
{
    public sealed class ListDescendingComparer<T> : IComparer<IReadOnlyList<T>> where T : IComparable
    {
        public int Compare(IReadOnlyList<T> left, IReadOnlyList<T> right)
        {
            if (right == null)
            {
                return left == null ? 0 : -1;
            }
            else if (left == null)
            {
                return 1;
            }
            Comparer<T> comparer = Comparer<T>.Default;
            var minLength = Math.Min(right.Count, left.Count);
            for (var i = 0; i < minLength; i++)
            {
                var result = comparer.Compare(right[i], left[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            // When the common prefix is equal, the longer list sorts first: for example, [3,1,0]
            // comes before [3,1].
            return right.Count.CompareTo(left.Count);
        }
    }
}
