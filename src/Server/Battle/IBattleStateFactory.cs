/*
 * Builds a battle state from an id and each side's team, commander, troops, artifacts, research,
 * placements and map entities, plus mode flags, game and battle modes, and the map.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Battle
{
    public interface IBattleStateFactory
    {
        /// <summary>
        /// The attacker and defender parameters match in order, except that only the attacker
        /// passes post-battle actions. isQuickBattle and isReplay follow after the defender's
        /// arguments.
        /// </summary>
        IBattleState Create(
            int id,
            ITeamState attackingTeam, ICommanderState attackingCommander, ITroopState[] attackingTroops, IArtifactState[] attackingArtifacts, IResearchState[] attackingResearch, BattleTroopPlacementDefinition[] attackingPlacements, MapEntitySurrogateDefinition[] attackingMapEntities, PostBattleAction[] attackerPostBattleActions,
            ITeamState defendingTeam, ICommanderState defendingCommander, ITroopState[] defendingTroops, IArtifactState[] defendingArtifacts, IResearchState[] defendingResearch, BattleTroopPlacementDefinition[] defendingPlacements, MapEntitySurrogateDefinition[] defendingMapEntities,
            bool isQuickBattle, bool isReplay,
            GameMode gameMode,
            BattleMode battleMode,
            MapFormat map);
    }
}
