namespace Fennelia.Utilities.ScriptableObjects.Ai.RequestIds
{
    /// <summary>
    /// Rank steps for AI calculations. Medium is the rank a calculation gets by default.
    /// </summary>
    public static class AiRanking
    {
        public const int Medium = 40;
        public const int High = 60;
    }
}
