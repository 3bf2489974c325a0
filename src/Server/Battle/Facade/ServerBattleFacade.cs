/*
 * Groups the server's battle sub-facades behind one object and exposes the battle state they work
 * on. Most properties read or write straight through to the IBattleState given at construction.
 * That one instance is kept and refilled rather than replaced. ReplaceState and Deserialize empty
 * it, then overwrite it by round-tripping JSON. After that they rebuild the map entities and pass
 * the map to the level facade. Clear resets to an inactive, non-quick battle by passing a fresh
 * state with the same id and map to ReplaceState.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System;
using System.Collections.Generic;
using UnityEngine;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle.States;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleFacade : IServerBattleFacade
    {
        /// <summary>
        /// This is the single state object that every pass-through property and method below reads
        /// or writes.
        /// </summary>
        private IBattleState _battleState;
        private IJsonSerializer _jsonSerializer;

        public IBattleState State => _battleState;

        public ServerBattleFacade(IServerBattleTeamFacade teamFacade, IServerBattleCommanderFacade commanderFacade, IServerBattleTroopFacade troopFacade, IServerArtifactFacade artifactFacade, IServerBattleQueueFacade queueFacade, IBattleState battleState, ICommonBattleCommandsFacade commandsFacade, ICommonBattleSpellFacade spellFacade, ICommonBattleBacteriaFacade bacteriaFacade, IServerBattleLevelFacade levelFacade, IServerBattleMapEntityFacade mapEntityFacade, IJsonSerializer jsonSerializer, IServerResearchFacade researchFacade)
        {
            Teams = teamFacade;
            Commanders = commanderFacade;
            Troops = troopFacade;
            Artifacts = artifactFacade;
            Queue = queueFacade;
            Commands = commandsFacade;
            Spell = spellFacade;
            Bacterias = bacteriaFacade;
            Level = levelFacade;
            MapEntities = mapEntityFacade;
            Research = researchFacade;

            _battleState = battleState;
            _jsonSerializer = jsonSerializer;
        }

        public void Clear()
        {
            // A new state keeps the current id and map, so the reset battle stays identifiable and
            // the level facade is handed the same map back.
            var state = new Common.Battle.States.BattleState(_battleState.Id);
            state.IsActive = false;
            state.IsQuickBattle = false;
            state.Map = _battleState.Map;
            // Silent is true, so the level facade receives the map change in silent mode.
            ReplaceState(state, true);
        }

        public Action OnSetup { get; set; }


        public ICommonBattleBacteriaFacade Bacterias { get; private set; }

        public IServerBattleTeamFacade Teams { get; private set; }
        /// <summary>
        /// These explicit interface members return the same objects, typed as their common
        /// interfaces, for callers that only know ICommonBattleFacade.
        /// </summary>
        ICommonBattleTeamFacade ICommonBattleFacade.Teams => Teams;

        public IServerBattleCommanderFacade Commanders { get; private set; }
        ICommonBattleCommanderFacade ICommonBattleFacade.Commanders => Commanders;

        public IServerBattleTroopFacade Troops { get; private set; }
        ICommonBattleTroopFacade ICommonBattleFacade.Troops => Troops;

        public IServerArtifactFacade Artifacts { get; private set; }
        IArtifactFacade ICommonBattleFacade.Artifacts => Artifacts;

        public IServerResearchFacade Research { get; private set; }
        IResearchFacade ICommonBattleFacade.Research => Research;

        public IServerBattleQueueFacade Queue { get; private set; }
        ICommonBattleQueueFacade ICommonBattleFacade.Queue => Queue;

        public IServerBattleLevelFacade Level { get; private set; }
        ICommonBattleLevelFacade ICommonBattleFacade.Level => this.Level;

        public IServerBattleMapEntityFacade MapEntities { get; private set; }
        ICommonBattleMapEntityFacade ICommonBattleFacade.MapEntities => this.MapEntities;

        public ICommonBattleCommandsFacade Commands { get; private set; }

        public ICommonBattleSpellFacade Spell { get; private set; }

        /// <summary>
        /// These flags live on the battle state, not the facade, so they are included in Serialize
        /// and take whatever values ReplaceState or Deserialize load.
        /// </summary>
        public bool IsBattleActive
        {
            get { return _battleState.IsActive; }
            set { _battleState.IsActive = value; }
        }

        public bool IsBattleFinalized
        {
            get { return _battleState.IsFinalized; }
            set { _battleState.IsFinalized = value; }
        }

        public bool IsQuickBattle
        {
            get { return _battleState.IsQuickBattle; }
            set { _battleState.IsQuickBattle = value; }
        }

        public bool IsReplay
        {
            get { return _battleState.IsReplay; }
            set { _battleState.IsReplay = value; }
        }

        public int InstanceRandomSeed => _battleState.InstanceRandomSeed;

        public SongsOfConquest.Common.BattleMode BattleMode
        {
            get { return _battleState.BattleMode; }
            set { _battleState.BattleMode = value; }
        }

        public ThreatLevelPayload ThreatLevel => _battleState.ThreatLevel;
        public ThreatLevelPayload DefenderThreatLevel => _battleState.DefenderThreatLevel;
        public GameMode GameMode => _battleState.GameMode;

        /// <summary>
        /// The count comes from the team facade; in a quick battle it is zero, because
        /// GetAllFightingClients returns an empty array.
        /// </summary>
        public int TotalClients => Teams.GetAllFightingClients().Length;

        public List<int> SyncedClients
        {
            get { return _battleState.SyncedClients; }
            set { _battleState.SyncedClients = value; }
        }
        public int StartedClients
        {
            get { return _battleState.StartedClients; }
            set { _battleState.StartedClients = value; }
        }

        /// <summary>
        /// The battle state itself serves as the bacteria owner for the battle as a whole.
        /// </summary>
        public IBacteriaOwner GetBattleNode()
        {
            return _battleState;
        }

        /// <summary>
        /// The whole battle state is serialized; Deserialize reads the same format back into this
        /// instance.
        /// </summary>
        public string Serialize()
        {
            return _jsonSerializer.ToJson(_battleState);
        }

        public Vector2Int Location => _battleState.Location;

        public BattleTroopPlacementDefinition[] AttackerTroopPlacements => _battleState.AttackerTroopPlacements;
        public BattleTroopPlacementDefinition[] DefenderTroopPlacements => _battleState.DefenderTroopPlacements;

        public int GenerateUniqueId()
        {
            return _battleState.GenerateUniqueId();
        }

        /// <summary>
        /// The held object is refilled in place instead of reassigned, so any other holder of that
        /// instance sees the new contents.
        /// </summary>
        public void ReplaceState(IBattleState state, bool silent)
        {
            _battleState.Clear();
            // The given state is copied through a JSON round trip. Any field the serializer does
            // not write keeps the value left by Clear.
            _jsonSerializer.FromJsonOverwrite(_jsonSerializer.ToJson(state), _battleState);
            // Map entities are rebuilt only after the data is in place, and then the map goes to
            // the level facade along with the caller's silent flag.
            this.MapEntities.RebuildEntities();
            this.Level.ReplaceMap(state.Map, silent);
        }

        public void Deserialize(string json)
        {
            _battleState.Clear();
            _jsonSerializer.FromJsonOverwrite(_jsonSerializer.ToJson(new BattleState(_battleState.Id)), _battleState); // Clear the data first
            // The reset above means fields absent from json take fresh BattleState values instead
            // of data left from the previous battle.
            _jsonSerializer.FromJsonOverwrite(json, _battleState);
            this.MapEntities.RebuildEntities();
            // Unlike ReplaceState, this step always passes false for silent.
            this.Level.ReplaceMap(_battleState.Map, false);
        }
    }
}
