namespace SongsOfConquest.Common.Map
{
    /// <summary>
    /// The ground theme indices a map tile holds (IMap.GetTheme). A theme's faction index is the
    /// theme plus one, so Tropical goes with faction 1, Snow with 2, Winter with 3, Summer with 4.
    /// </summary>
    public static class Theme
    {
        public const byte Tropical = 0;
        public const byte Snow = 1;
        public const byte Winter = 2;
        public const byte Summer = 3;
    }
}
