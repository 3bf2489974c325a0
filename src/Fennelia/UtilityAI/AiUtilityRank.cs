namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Named ranks for calculations. An option's rank is the highest rank among its considerations,
    /// and a higher rank wins over any score of a lower one.
    /// </summary>
    public static class AiUtilityRank
    {
        public const int Highest = 100;
    }
}
