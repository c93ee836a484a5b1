/*
 * Builds new arrays rather than changing the input: appending one element, dropping one position,
 * or making a shallow copy, each with its own rule for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileClient.Data
{
    /// <summary>
    /// This class provides useful methods for dealing with C# arrays.
    /// </summary>
    internal static class ArrayHelper
    {
        public static T[] Add<T>(T[] data, T value)
        {
            if (data == null)
            {
                // A null array counts as empty, so the result holds only value.
                return new[] { value };
            }
            else
            {
                return data.Concat(new[] { value }).ToArray();
            }
        }

        public static T[] RemoveAt<T>(T[] data, int index)
        {
            if (data == null)
            {
                return new T[0];
            }
            else
            {
                // An out-of-range index matches no position, so the result is an unchanged copy.
                return data.Where((item, i) => i != index).ToArray();
            }
        }

        public static T[] Clone<T>(T[] data)
        {
            if (data == null)
            {
                // Null stays null here, unlike Add and RemoveAt.
                return null;
            }

            var clone = new T[data.Length];
            data.CopyTo(clone, 0);
            return clone;
        }
    }
}
