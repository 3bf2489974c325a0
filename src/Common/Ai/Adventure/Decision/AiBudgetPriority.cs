namespace SongsOfConquest.Common.Ai.Adventure.Decision
{
    /// <summary>
    /// Budget priority bands for building options, named after their value and matching the
    /// building entries of BudgetPriority. A higher band wins the budget.
    /// </summary>
    public static class AiBudgetPriority
    {
        public const uint Level_0 = 0;
        public const uint Level_5 = BudgetPriority.BuildingAlmostNever;
        public const uint Level_25 = BudgetPriority.BuildingRarely;
        public const uint Level_50 = BudgetPriority.BuildingSometimes;
        public const uint Level_75 = BudgetPriority.BuildingOften;
        public const uint Level_85 = BudgetPriority.BuildingVeryOften;
        public const uint Level_95 = BudgetPriority.BuildingAlways;
    }
}
