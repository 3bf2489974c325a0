/*
 * Root battle facade. It groups sub-facades for teams, commanders, troops, artifacts, research,
 * queue, commands, bacterias, level, map entities and spells, plus battle-wide flags, game mode,
 * seed and threat levels.
 */
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Battle
{
    public interface ICommonBattleFacade
    {
        ICommonBattleTeamFacade Teams { get; }
        ICommonBattleCommanderFacade Commanders { get; }
        ICommonBattleTroopFacade Troops { get; }
        IArtifactFacade Artifacts { get; }
        IResearchFacade Research { get; }
        ICommonBattleQueueFacade Queue { get; }
        ICommonBattleCommandsFacade Commands { get; }
        ICommonBattleBacteriaFacade Bacterias { get; }
        ICommonBattleLevelFacade Level { get; }
        ICommonBattleMapEntityFacade MapEntities { get; }
        ICommonBattleSpellFacade Spell { get; }

        GameMode GameMode { get; }

        void Clear();

        /// <summary>
        /// These flags share names with IsActive, IsFinalized and IsQuickBattle on IBattleState.
        /// IsReplay and InstanceRandomSeed are get-only here, although IBattleState lets them be
        /// set.
        /// </summary>
        bool IsBattleActive { get; set; }
        bool IsBattleFinalized { get; set; }

        bool IsQuickBattle { get; set; }

        int InstanceRandomSeed { get; }

        BattleMode BattleMode { get; set; }
        ThreatLevelPayload ThreatLevel { get; }
        ThreatLevelPayload DefenderThreatLevel { get; }

        bool IsReplay { get; }
    }
}
