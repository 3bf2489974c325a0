/*
 * Lists income sources, numbered implicitly from 0 in declaration order, so reordering them
 * renumbers them.
 */
namespace SongsOfConquest.Common.Economy
{
	public enum IncomeSourceType
	{
		TownsAndSettlements,
		Entities,
		Artifacts,
		Skills,
		Occupy,
		Research,
		Buildings,
		Events
	}
}
