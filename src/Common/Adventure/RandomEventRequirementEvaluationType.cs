/*
 * Whether all requirements (AND, 0) or any one (OR, 1) must hold.
 */
namespace SongsOfConquest.Common.Adventure
{
	public enum RandomEventRequirementEvaluationType
	{
		AND = 0,
		OR  = 1,
	}
}
