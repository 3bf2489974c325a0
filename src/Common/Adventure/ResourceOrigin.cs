/*
 * Labels where a resource change came from: pickup, income, sales, expense or coop.
 */
namespace SongsOfConquest.Common.Adventure
{
	public enum ResourceOrigin
	{
		PickUp = 0,
		Income = 1,
		Sales = 2,
	   	Expense = 3,
		Coop = 4
	}
}
