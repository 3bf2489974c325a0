namespace SongsOfConquest.Common.Ai.Adventure
{
	public enum BudgetCategory : int
	{
		/// <summary>
		/// Values are single bits, so categories can be combined with bitwise or; None is zero.
		/// </summary>
		None					= 0 << 0,
		ArmyRecruitment			= 1 << 0, // for recruiting new armies only, merging more troops or healing
		Building				= 1 << 1, // for buliding new buildings
	}
}
