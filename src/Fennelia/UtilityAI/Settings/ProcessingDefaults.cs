namespace Fennelia.UtilityAI.Settings
{
    /// <summary>
    /// How much reasoning work is done per frame unless the owner sets other limits.
    /// </summary>
    public static class ProcessingDefaults
    {
        public const int MinConsiderationsPerFrame = 5;

        public const int MinOptionsPerFrame = 3;
    }
}
