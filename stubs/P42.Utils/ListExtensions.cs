// Stand-in for P42.Utils (not served): the AddRange extension on lists.
using System.Collections.Generic;

namespace P42.Utils
{
    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.Add(item);
        }
    }
}
