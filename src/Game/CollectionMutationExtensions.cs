using System.Collections.Generic;

namespace SongsOfConquest
{
    /// <summary>
    /// In-place changes to collections: shuffling with the engine's random generator, and adding
    /// a sequence to any collection (sets included).
    /// </summary>
    public static class CollectionMutationExtensions
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates) with the engine's random generator, so seeding
        /// that generator first makes the order repeatable.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// Adds every item in order; a set keeps only the items it does not hold yet.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
