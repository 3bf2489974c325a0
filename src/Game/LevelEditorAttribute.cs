/*
 * Marks a field, property, class or struct for the level editor with a localization path, a
 * nesting flag and the content profiles it applies to. Every constructor ends in the first one, so
 * all three properties are always set.
 */
using System;
using Fennelia.Utilities;

namespace SongsOfConquest
{
    /// <summary>
    /// Shows a field in the level editor under the given localization path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public class LevelEditorAttribute : Attribute
    {
        public string Path { get; }
        public bool IsNested { get; }
        public ContentProfileType ContentProfile { get; }

        public LevelEditorAttribute(string path = null, bool isNested = false, ContentProfileType contentProfile = ContentProfileType.All)
        {
            Path = path;
            IsNested = isNested;
            ContentProfile = contentProfile;
        }

        /// <summary>
        /// Keeps nesting off and passes the given profile through to the main constructor.
        /// </summary>
        public LevelEditorAttribute(string path, ContentProfileType profile)
            : this(path, false, profile)
        {
        }

        /// <summary>
        /// Takes the profile before the nesting flag, then swaps them into the main constructor's
        /// order.
        /// </summary>
        public LevelEditorAttribute(string path, ContentProfileType profileTypes, bool isNested = false)
            : this(path, isNested, profileTypes)
        {
        }
    }
}
