/*
 * Adds items from a sequence to a list or collection through two AddRange extension overloads. The
 * IList overload appends every item and rejects null arguments. The ICollection overload appends
 * only items not already present, and because the collection grows as it goes, repeats inside the
 * input are also added once.
 */
using System;
using System.Collections.Generic;

namespace MelbeTo.Core.Helpers
{
    public static class AddRangeUtils
    {
        /// <summary>
        /// Callers whose variable is typed IList bind to this overload, since an identity
        /// conversion beats the conversion to ICollection, so they get no duplicate filtering.
        /// </summary>
        public static void AddRange<T>(this IList<T> initial, IEnumerable<T> added)
        {
            if (initial == null)
                throw new ArgumentNullException(nameof(initial));

            if (added == null)
                throw new ArgumentNullException(nameof(added));

            foreach (var item in added)
            {
                initial.Add(item);
            }
        }

        /// <summary>
        /// Appends only the items the collection does not already contain.
        /// </summary>
        public static void AddRange<T>(this System.Collections.Generic.ICollection<T> collection, IEnumerable<T> enumerable)
        {
            foreach (var item in enumerable)
            {
                // Contains is checked once per item, so the cost grows with collection size times
                // input size.
                if (!collection.Contains(item))
                {
                    collection.Add(item);
                }
            }
        }
    }
}
