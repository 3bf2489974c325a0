/*
 * Lists battle troop view states and adds two aliases that share values with existing members.
 */
namespace SongsOfConquest.Client.Battle
{
	public enum BattleTroopViewStateType
	{
		Idle,
		Move,
		MeleeAttack,
		RangedAttack,
		Hit,
		Dead,
		UsingAbility,
		Ready,
		/// <summary>
		/// Because of these aliases, a switch cannot have separate cases for RangedAttack and
		/// UsingRangedAbility, or for MeleeAttack and Attacking, since those labels have the same
		/// value.
		/// </summary>
		UsingRangedAbility = RangedAttack,
		Attacking = MeleeAttack
	}
}
