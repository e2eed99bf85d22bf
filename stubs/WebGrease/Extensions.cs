// Stand-in for WebGrease (not served here): the ForEach extension of WebGrease.Css.Extensions.
using System;
using System.Collections.Generic;

namespace WebGrease.Css.Extensions
{
    public static class ListExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (var item in list)
            {
                action(item);
            }
        }
    }
}
