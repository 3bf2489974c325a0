namespace SongsOfConquest.Common.Ai.Adventure.Decision
{
    /// <summary>
    /// The refusal codes of the build and level-up commands that the AI treats specially.
    /// </summary>
    public static class ValidationErrors
    {
        /// <summary>
        /// Not enough resources now; the AI may wait for the next round's income.
        /// </summary>
        public const byte InsufficientResourcesNextRound = 14;

        public const byte RequiredBuildingsNotMet = 15;

        public const byte BuildingRequirementsNotMet = 16;
    }
}
