/*
 * Mutable state of one battle. It holds the map, activity and replay flags, synced clients, the
 * troop queue, attacking and defending team ids, entity lists, turn, seed, placements, mode, AI
 * state and threat levels. It is itself a bacteria owner and a research, unique-id and artifact
 * provider. Most members are settable, but Size, Location, the four entity lists and Ai have
 * getters only.
 */
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public interface IBattleState : IBacteriaOwner, IResearchProvider, IUniqueIdProvider, IArtifactProvider
    {
        MapFormat Map { get; set; }

        bool IsActive { get; set; }
        bool IsFinalized { get; set; }

        bool IsQuickBattle { get; set; }
        bool IsReplay { get; set; }

        Vector2Int Size { get; }
        List<int> SyncedClients { get; set; }
        int StartedClients { get; set; }

        IList<QueuedTroop> Queue { get; set; }
        int AttackingTeamId { get; set; }
        int DefendingTeamId { get; set; }

        /// <summary>
        /// These lists cannot be replaced through the interface, though their contents can be
        /// changed through List.
        /// </summary>
        List<ITeamState> BattleTeams { get; }
        List<ICommanderState> BattleCommanders { get; }
        List<IBattleTroopState> BattleTroops { get; }
        List<IMapEntityState> MapEntityStates { get; }

        List<PostBattleAction> AttackerPostBattleActions { get; set; }

        int HighestID { get; set; }

        /// <summary>
        /// The explicit public here changes nothing, because interface members are public by
        /// default.
        /// </summary>
        public GameMode GameMode { get; set; }

        void Clear();

        public Vector2Int Location { get; }

        BattleSurroundings Surroundings { get; set; }

        public int CurrentTurn { get; set; }
        public int CurrentTroopId { get; set; }

        public int InstanceRandomSeed { get; set; }

        BattleTroopPlacementDefinition[] AttackerTroopPlacements { get; set; }
        BattleTroopPlacementDefinition[] DefenderTroopPlacements { get; set; }
        int CurrentEndTurnRound { get; set; }
        BattleMode BattleMode { get; set; }
        IAiBattleState Ai { get; }

        ThreatLevelPayload ThreatLevel { get; set; }
        ThreatLevelPayload DefenderThreatLevel { get; set; }
    }

    /// <summary>
    /// Serializable entry for a surrounding map entity. blueprintId is a ushort (0 to 65535) and
    /// variation a byte (0 to 255), with overrideVariation kept as a separate flag.
    /// </summary>
    [System.Serializable]
    public struct BattleSurroundingMapEntity
    {
        public ushort blueprintId;
        public int team;
        public bool overrideVariation;
        public byte variation;
    }
}
