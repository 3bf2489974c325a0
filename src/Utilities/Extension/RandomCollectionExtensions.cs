using System;
using System.Collections.Generic;
using System.Linq;
using Random = Unity.Mathematics.Random;

namespace SongsOfConquest.Utilities.Extension
{
    /// <summary>
    /// Collection picks and shuffles driven by a seeded generator. The generator is taken by value,
    /// so the caller's own generator does not advance: the same state gives the same result.
    /// </summary>
    public static class RandomCollectionExtensions
    {
        /// <summary>
        /// One element drawn with the generator; throws when there is none.
        /// </summary>
        public static T Random<T>(this IEnumerable<T> source, Random random)
        {
            var list = source as IReadOnlyList<T> ?? source.ToList();
            if (list.Count == 0)
            {
                throw new InvalidOperationException("Cannot pick a random element from an empty sequence");
            }

            return list[random.NextInt(0, list.Count)];
        }

        /// <summary>
        /// Count elements drawn with the generator, each independently (one element may come up more
        /// than once). False, with an empty array, when there is nothing to draw.
        /// </summary>
        public static bool GetRandom<T>(this IReadOnlyList<T> source, out T[] selected, Random random, int count)
        {
            if (source == null || source.Count == 0 || count <= 0)
            {
                selected = Array.Empty<T>();
                return false;
            }

            selected = new T[count];
            for (int i = 0; i < count; i++)
            {
                selected[i] = source[random.NextInt(0, source.Count)];
            }

            return true;
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.NextInt(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
