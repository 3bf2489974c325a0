using System;

namespace Fennelia.Utilities
{
    /// <summary>
    /// The members of an enum, read once: Names[i] is the name of Values[i], in the order of
    /// their values. Aliases (names sharing a value) each have their own entry.
    /// </summary>
    public static class EnumUtility<T> where T : struct, Enum
    {
        public static readonly T[] Values = (T[])Enum.GetValues(typeof(T));

        public static readonly string[] Names = Enum.GetNames(typeof(T));

        public static int Count => Values.Length;
    }
}
