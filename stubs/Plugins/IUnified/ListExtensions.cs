// Stand-in for the IUnified plug-in: the list helper its containers use.
using System;
using System.Collections.Generic;

namespace Assets.IUnified
{
    public static class ListExtensions
    {
        /// <summary>The index of the first element that matches, or -1.</summary>
        public static int FirstIndexWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
                if (predicate(list[i])) return i;
            return -1;
        }
    }
}
