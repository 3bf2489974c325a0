// Stand-in for the DI container's helper library: small sequence helpers.
using System.Collections.Generic;
using System.Linq;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>The sequence without every element equal to the given one.</summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            return source.Where(x => !comparer.Equals(x, item));
        }
    }
}
