namespace SongsOfConquest.Common.Ai.Adventure.Considerations
{
    /// <summary>
    /// Named ranks for adventure calculations. A calculation starts at rank 40, so VeryLow puts an
    /// option behind every option of a normal rank, whatever its score.
    /// </summary>
    public static class CalculationRank
    {
        public const int VeryLow = 10;
    }
}
