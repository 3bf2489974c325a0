using System;
using System.Collections.Generic;
using Fennelia.Utilities;

namespace SongsOfConquest
{
    public static class ContentProfileTypeExtensions
    {
        private static readonly ContentProfileType[] _singleProfiles = CollectSingleProfiles();

        /// <summary>
        /// True when the given content profile shares at least one profile with this one.
        /// </summary>
        public static bool IsIncludedInProfile(this ContentProfileType profile, ContentProfileType other)
        {
            return (profile & other) != ContentProfileType.None;
        }

        /// <summary>
        /// The single profiles this value consists of, in ascending order.
        /// </summary>
        public static IEnumerable<ContentProfileType> GetAllIncludedTypes(this ContentProfileType profile)
        {
            foreach (ContentProfileType single in _singleProfiles)
            {
                if ((profile & single) == single)
                {
                    yield return single;
                }
            }
        }

        private static ContentProfileType[] CollectSingleProfiles()
        {
            var result = new List<ContentProfileType>();
            foreach (ContentProfileType value in Enum.GetValues(typeof(ContentProfileType)))
            {
                int bits = (int)value;
                // Exactly one bit set, and each value once.
                if (bits != 0 && (bits & (bits - 1)) == 0 && !result.Contains(value))
                {
                    result.Add(value);
                }
            }
            result.Sort();
            return result.ToArray();
        }
    }
}
