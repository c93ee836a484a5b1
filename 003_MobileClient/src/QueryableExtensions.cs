/*
 * Walks an IQueryable as sliding windows of neighbouring items, reading each step from an
 * in-memory page fetched with Skip/Take instead of querying once per item. Count runs once before
 * iteration, and each page is a separate query. When disableCache is set, each page is only as
 * large as one window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MobileClient
{
	public static class QueryableExtensions
    {
        public static IEnumerable<Tuple<T, T, T>> WithPreviousAndNext<T>(this IQueryable<T> collection, bool disableCache)
        {
            int count = collection.Count();
            if (count == 0)
                yield break;

            int cacheSize = disableCache ? 3 : 30;
            List<T> bucket = new List<T>();

            for (int i = 0; i < count; i++)
            {
                // A page is refetched every cacheSize-2 steps, so the step's three items always
                // fit in it: with 30, pages start at 0, 28 and 56. For example, [a,b,c] yields
                // (default,a,b), then (a,b,c), then (b,c,default).
                int j = i % (cacheSize - 2);
                if (j == 0)
                    bucket = collection.Skip(i).Take(cacheSize).ToList();
                List<T> list = bucket.Skip(j).Take(3).ToList();
                if (i == 0)
                    yield return new Tuple<T, T, T>(default(T), list.FirstOrDefault(), list.ElementAtOrDefault(1));
                if (list.Count > 1)
                    yield return new Tuple<T, T, T>(list.FirstOrDefault(), list.ElementAtOrDefault(1), list.ElementAtOrDefault(2));
            }
        }

        public static IEnumerable<Tuple<T, T>> WithNext<T>(this IQueryable<T> collection, bool disableCache)
        {
            int count = collection.Count();
            if (count == 0)
                yield break;

            int cacheSize = disableCache ? 2 : 20;
            List<T> bucket = new List<T>();

            for (int i = 0; i < count; i++)
            {
                int j = i % (cacheSize - 1);
                if (j == 0)
                    bucket = collection.Skip(i).Take(cacheSize).ToList();
                List<T> list = bucket.Skip(j).Take(2).ToList();
                // On the last step the list holds one item, so the tuple repeats it: [a,b] yields
                // (a,b), then (b,b).
                yield return new Tuple<T, T>(list.FirstOrDefault(), list.LastOrDefault());
            }
        }
    }
}
