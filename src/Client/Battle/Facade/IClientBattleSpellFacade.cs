/*
 * Adds client-side spell queries to the shared battle spell facade. Each query takes the spell and
 * a commander and returns one of the following: details for display, whether the spell is cast
 * instantly, how many targets it takes, or a preview against one troop.
 */
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Client.Battle.Facade
{
	public interface IClientBattleSpellFacade : ICommonBattleSpellFacade
	{
		IDetails GetDetails(ISpellDefinition spell, ICommanderState commander);
		bool IsCastedInstantly(ISpellDefinition spell, ICommanderState castingCommander);
		int SpellTargetCount(ISpellDefinition spell, ICommanderState castingCommander);
		SpellPreview GetSpellPreview(ISpellDefinition spell, ICommanderState castingCommander, IBattleTroopState troop);
	}
}
