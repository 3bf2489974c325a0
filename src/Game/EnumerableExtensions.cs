using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest
{
    public static class EnumerableExtensions
    {
        /// <summary>Seed value of GetRandom meaning "not seeded".</summary>
        public const int Unseeded = -1;

        /// <summary>Runs the action on each element in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static void Sort<T>(this T[] array, Comparison<T> comparison) => Array.Sort(array, comparison);

        /// <summary>An element chosen with the engine's random generator; throws when there is none.</summary>
        public static T Random<T>(this IEnumerable<T> source)
        {
            var list = AsList(source);
            if (list.Count == 0)
            {
                throw new InvalidOperationException("Cannot pick a random element from an empty sequence");
            }

            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>An element chosen from the seed: the same seed over the same sequence picks the same element. Throws when there is none.</summary>
        public static T Random<T>(this IEnumerable<T> source, uint seed)
        {
            var list = AsList(source);
            if (list.Count == 0)
            {
                throw new InvalidOperationException("Cannot pick a random element from an empty sequence");
            }

            return list[new System.Random(unchecked((int)seed)).Next(list.Count)];
        }

        /// <summary>
        /// Picks an element, seeded unless the seed is Unseeded (-1); returns false, with the
        /// default value, when the sequence is empty.
        /// </summary>
        public static bool GetRandom<T>(this IEnumerable<T> source, out T item, int seed = Unseeded)
        {
            var list = AsList(source);
            if (list.Count == 0)
            {
                item = default;
                return false;
            }

            int index = seed == Unseeded
                ? UnityEngine.Random.Range(0, list.Count)
                : new System.Random(seed).Next(list.Count);
            item = list[index];
            return true;
        }

        /// <summary>The positions of every element equal to the value (by the type's default equality).</summary>
        public static IEnumerable<int> FindAllIndicesOf<T>(this T[] array, T value)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < array.Length; i++)
            {
                if (comparer.Equals(array[i], value))
                {
                    yield return i;
                }
            }
        }

        private static IReadOnlyList<T> AsList<T>(IEnumerable<T> source)
        {
            return source as IReadOnlyList<T> ?? source.ToList();
        }

        /// <summary>
        /// An element drawn from the seed with a chance proportional to its weight.
        /// </summary>
        public static T RandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector, int seed)
        {
            var list = AsList(source);
            if (list.Count == 0)
            {
                throw new InvalidOperationException("Cannot pick a random element from an empty sequence");
            }

            float total = 0f;
            int lastWeighted = -1;
            for (int i = 0; i < list.Count; i++)
            {
                float weight = weightSelector(list[i]);
                if (weight > 0f)
                {
                    total += weight;
                    lastWeighted = i;
                }
            }

            if (lastWeighted < 0)
            {
                return list[0];
            }

            float roll = (float)(new System.Random(seed).NextDouble() * total);
            for (int i = 0; i < list.Count; i++)
            {
                float weight = weightSelector(list[i]);
                if (weight <= 0f)
                {
                    continue;
                }

                if (roll < weight)
                {
                    return list[i];
                }

                roll -= weight;
            }

            // Float rounding can leave the roll just past the sum; the last weighted element takes it.
            return list[lastWeighted];
        }
    }
}
