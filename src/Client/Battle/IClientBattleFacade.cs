/*
 * Groups the client battle facades behind one root on top of the shared battle facade: teams,
 * commanders, troops, artifacts, research, commands, selection, spells, level and map entities.
 * The root also turns state into a JSON string and back, swaps in a whole battle state with a
 * silent flag, and picks the battle music type.
 */
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using Fennelia.Sound;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;

namespace SongsOfConquest.Client.Battle
{
	public interface IClientBattleFacade : ICommonBattleFacade
	{
		IClientBattleTeamFacade Teams { get; }
		IClientBattleCommanderFacade Commanders { get; }
		IClientBattleTroopFacade Troops { get; }
		IClientArtifactFacade Artifacts { get; }
		IClientResearchFacade Research { get; }
		IClientBattleCommandsFacade Commands { get; }
		IClientBattleSelectionFacade Selection { get; }
		IClientBattleSpellFacade Spell { get; }
		IClientBattleLevelFacade Level { get; }
		IClientBattleMapEntityFacade MapEntities { get; }
		void Deserialize(string json);
		string Serialize();
		void ReplaceState(IBattleState state, bool silent);
		MusicType GetMusic();
	}
}
