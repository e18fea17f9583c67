/*
 * Tests whether a value lies in a closed range, accepting the two bounds in either order, with an
 * optional comparer that falls back to Comparer<T>.Default.
 */
using System;
using System.Collections.Generic;

namespace Quarolia.Extensions
{
    ///<summary>
    ///  功能描述:泛型可拓展比较静态类
    ///</summary>
    public static class ComparableExtensions
    {
        public static bool IsBetween<T>(this T value, T minValue, T maxValue) where T : IComparable<T>
        {
            return value.IsBetween(minValue, maxValue, null);
        }

        public static bool IsBetween<T>(this T value, T minValue, T maxValue, IComparer<T> comparer) where T : IComparable<T>
        {
            comparer = comparer ?? Comparer<T>.Default;

            // Reversed bounds take the last branch; for example IsBetween(5, 10, 1) checks 5 >= 1
            // and 5 <= 10, which is true. Equal bounds accept only that one value.
            var r = comparer.Compare(minValue, maxValue);
            if (r < 0)
                return (comparer.Compare(value, minValue) >= 0 && comparer.Compare(value, maxValue) <= 0);
            if (r == 0)
                return (comparer.Compare(value, minValue) == 0);
            return (comparer.Compare(value, maxValue) >= 0 && comparer.Compare(value, minValue) <= 0);
        }
    }

}
