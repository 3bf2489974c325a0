/*
 * Server view of one battle. It exposes sub-facades for teams, commanders, troops, artifacts,
 * research, queue, level and map entities, along with the battle's bacteria node and client sync
 * counters. It also provides string serialization, state replacement and the troop placement
 * definitions for both sides.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Battle.Facade;
using UnityEngine;

namespace SongsOfConquest.Server.Battle
{
    /// <summary>
    /// Because the facade itself is an IUniqueIdProvider, it can be passed as the id generator that
    /// the commander, troop and map entity facades' creation methods take.
    /// </summary>
    public interface IServerBattleFacade : ICommonBattleFacade, IUniqueIdProvider
    {
        Action OnSetup { get; set; }
        IServerBattleTeamFacade Teams { get; }
        IServerBattleCommanderFacade Commanders { get; }
        IServerBattleTroopFacade Troops { get; }
        IServerArtifactFacade Artifacts { get; }
        IServerResearchFacade Research { get; }
        IServerBattleQueueFacade Queue { get; }
        IServerBattleLevelFacade Level { get; }
        IServerBattleMapEntityFacade MapEntities { get; }

        IBacteriaOwner GetBattleNode();

        /// <summary>
        /// TotalClients is read-only, while SyncedClients and StartedClients can be set by callers.
        /// </summary>
        int TotalClients { get; }
        List<int> SyncedClients { get; set; }
        int StartedClients { get; set; }

        string Serialize();
        void Deserialize(string json);

        void ReplaceState(IBattleState state, bool silent);

        Vector2Int Location { get; }
        BattleTroopPlacementDefinition[] AttackerTroopPlacements { get; }
        BattleTroopPlacementDefinition[] DefenderTroopPlacements { get; }
        IBattleState State { get; }
    }
}
