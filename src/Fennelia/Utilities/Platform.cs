namespace Fennelia.Utilities
{
    /// <summary>The kind of device the program runs on.</summary>
    public static class Platform
    {
        public enum Type
        {
            Standalone,
        }

        /// <summary>Always Standalone: the program runs as a desktop process.</summary>
        public static Type Current => Type.Standalone;
    }
}
