namespace SongsOfConquest.Common.Ai.Adventure.Decision
{
    /// <summary>
    /// The refusal codes of the build and level-up commands that the AI treats specially. The
    /// codes match those commands: 14 is "can't afford" for building, levelling up and walls, 15 a
    /// missing building for levelling up and walls, 16 unmet building requirements on a build site.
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
