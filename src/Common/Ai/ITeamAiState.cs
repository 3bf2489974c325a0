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
	}
}
