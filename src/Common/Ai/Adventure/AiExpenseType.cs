namespace SongsOfConquest.Common.Ai.Adventure
{
	/// <summary>
	/// Recurring is zero, so an unspecified expense is treated as lasting several rounds.
	/// </summary>
	public enum AiExpenseType : int
	{
		/// <summary>
		/// Expense that lasts over multiple  rounds (e.g. troops, workers...)
		/// </summary>
		Recurring		= 0,

		/// <summary>
		/// Expense one subjects our budget only on one round (e.g. buildings, wells, resource generators)
		/// </summary>
		NonRecurring	= 1,
	}
}
