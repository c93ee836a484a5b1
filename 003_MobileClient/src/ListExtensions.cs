using System;
using System.Collections.Generic;

namespace MobileClient
{
    public static class ListExtensions
    {
        /// <summary>
        /// Inserts the item before the first one that sorts after it, so a sorted list stays
        /// sorted and equal items keep their order of arrival.
        /// </summary>
        public static void Insert<T>(this IList<T> list, T item, Comparison<T> comparison)
        {
            int index = 0;
            while (index < list.Count && comparison(list[index], item) <= 0)
                index++;
            list.Insert(index, item);
        }
    }
}
