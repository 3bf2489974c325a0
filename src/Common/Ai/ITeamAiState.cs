namespace SongsOfConquest.Common.Ai
{
	public interface ITeamAiState
	{
		/// <summary>
		/// Army value the team aims to own.
		/// </summary>
		int WantedArmyValue { get; set; }
		AiGrudge Grudge { get; }
		PriorityBudgetState Budget { get; }
		/// <summary>
		/// The preferences the AI picked for the team and the game phase they were picked for.
		/// </summary>
		AiSelectorState SelectorState { get; }
		/// <summary>
		/// The build plan picked for each of the team's towns and settlements, by map entity id.
		/// </summary>
		AISelectedBuildPlans SelectedBuildPlans { get; }
	}
}
