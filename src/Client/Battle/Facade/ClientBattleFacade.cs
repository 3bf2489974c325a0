/*
 * Single entry point that groups the client battle sub-facades and passes the shared battle
 * state's flags through as properties. Each client sub-facade is also returned, typed to its
 * common interface, through an explicit ICommonBattleFacade member, so shared code gets the same
 * instances. Initialize must run to subscribe to new turns, which clear the troop selection, and
 * Dispose removes that subscription. ReplaceState and Deserialize round-trip JSON into the
 * existing state object, then rebuild map entities and hand the map to the level facade.
 */
using System;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.Facade
{
    //==================================================================================================================
    public class ClientBattleFacade : IClientBattleFacade, Common.Battle.ICommonBattleFacade, IInitializable, IDisposable
    {
        //--------------------------------------------------------------------------------------------------------------
        private IBattleState _battleState;
        /// <summary>
        /// Used by Serialize, and for copying data into the existing state object in ReplaceState
        /// and Deserialize.
        /// </summary>
        private IJsonSerializer _jsonSerializer;

        //--------------------------------------------------------------------------------------------------------------
        [Inject]
        // ---------------------------------------------------------------------------------------------------------
        public ClientBattleFacade(
            Facade.IClientBattleCommandsFacade commandsFacade,
            IClientBattleSelectionFacade selectionFacade,
            IClientBattleSpellFacade     spellFacade,
            Common.Battle.Facade.IClientBattleTeamFacade teamFacade,
            Common.Battle.Facade.IClientBattleCommanderFacade commanderFacade,
            Common.Battle.Facade.IClientBattleTroopFacade battleTroopFacade,
            IClientArtifactFacade battleArtifactFacade,
            Common.Battle.Facade.ICommonBattleQueueFacade queueFacade,
            IBattleState battleState,
            Common.Battle.Facade.ICommonBattleBacteriaFacade bacteriaFacade,
            IClientBattleLevelFacade levelFacade,
            IClientBattleMapEntityFacade mapEntityFacade,
            IJsonSerializer jsonSerializer,
            IClientResearchFacade researchFacade
        )
        {
            // The injected sub-facades are stored in properties with private setters, so they stay
            // fixed for the lifetime of this facade.
            Commands   = commandsFacade;
            Selection  = selectionFacade;
            Spell      = spellFacade;
            Teams      = teamFacade;
            Commanders = commanderFacade;
            Troops     = battleTroopFacade;
            Artifacts  = battleArtifactFacade;
            Queue      = queueFacade;
            _battleState = battleState;
            Bacterias = bacteriaFacade;
            Level      = levelFacade;
            MapEntities = mapEntityFacade;
            _jsonSerializer = jsonSerializer;
            Research = researchFacade;
        }
        
        // ---------------------------------------------------------------------------------------------------------
        public void Initialize()
        {
            // On each new turn the current troop selection is cleared. Dispose removes the same
            // handler, so a disposed facade stops reacting to turns.
            Commands.OnNewTurn += HandleNewTurn;
        }
        
        // ---------------------------------------------------------------------------------------------------------
        public void Dispose()
        {
            Commands.OnNewTurn -= HandleNewTurn;
        }

        // ---------------------------------------------------------------------------------------------------------
        void HandleNewTurn(Common.Battle.Facade.OnNewTurnPayload payload)
        {
            Selection.Clear();
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public bool IsBattleActive
        {
            // These flags live in the battle state, not in the facade, so whatever ReplaceState or
            // Deserialize writes into the state is what these properties report.
            get { return _battleState.IsActive; }
            set { _battleState.IsActive = value; ; }
        }

        //--------------------------------------------------------------------------------------------------------------
        public bool IsBattleFinalized
        {
            get { return _battleState.IsFinalized; }
            set { _battleState.IsFinalized = value; }
        }

        //--------------------------------------------------------------------------------------------------------------
        public bool IsQuickBattle
        {
            get { return _battleState.IsQuickBattle; }
            set { _battleState.IsQuickBattle = value; }
        }

        //--------------------------------------------------------------------------------------------------------------
        public int InstanceRandomSeed
        {
            // The seed and both threat levels are read-only here; only writes to the state object
            // change them.
            get { return _battleState.InstanceRandomSeed; }
        }

        //--------------------------------------------------------------------------------------------------------------
        public BattleMode BattleMode
        {
            get { return _battleState.BattleMode; }
            set { _battleState.BattleMode = value; }
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public ThreatLevelPayload ThreatLevel
        {
            get { return _battleState.ThreatLevel; }
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public ThreatLevelPayload DefenderThreatLevel
        {
            get { return _battleState.DefenderThreatLevel; }
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public bool IsReplay
        {
            get { return _battleState.IsReplay; }
            set { _battleState.IsReplay = value; }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void Clear()
        {
            _battleState.Clear();
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public Facade.IClientBattleCommandsFacade Commands { get; private set; }
        /// <summary>
        /// The explicit implementation returns the same client commands instance, typed as the
        /// common interface, for code that only knows ICommonBattleFacade. The members below follow
        /// the same pattern.
        /// </summary>
        Common.Battle.Facade.ICommonBattleCommandsFacade Common.Battle.ICommonBattleFacade.Commands { get {return this.Commands; } }

        //--------------------------------------------------------------------------------------------------------------
        public Facade.IClientBattleSelectionFacade Selection { get; private set; }
        
        //--------------------------------------------------------------------------------------------------------------
        public IClientBattleSpellFacade Spell { get; private set; }
        Common.Battle.Facade.ICommonBattleSpellFacade Common.Battle.ICommonBattleFacade.Spell { get {return this.Spell; } }
        
        //--------------------------------------------------------------------------------------------------------------
        public Common.Battle.Facade.ICommonBattleQueueFacade Queue { get; private set; }
        
        //--------------------------------------------------------------------------------------------------------------
        public Common.Battle.Facade.ICommonBattleBacteriaFacade Bacterias { get; private set; }

        //--------------------------------------------------------------------------------------------------------------
        public IClientBattleLevelFacade Level { get; private set; }
        Common.Battle.Facade.ICommonBattleLevelFacade Common.Battle.ICommonBattleFacade.Level { get {return this.Level; } }

        //--------------------------------------------------------------------------------------------------------------
        public IClientBattleMapEntityFacade MapEntities { get; private set; }
        Common.Battle.Facade.ICommonBattleMapEntityFacade          Common.Battle.ICommonBattleFacade.MapEntities { get { return this.MapEntities; } }
        
        //--------------------------------------------------------------------------------------------------------------
        public Common.Battle.Facade.IClientBattleTeamFacade Teams { get; private set; }
        Common.Battle.Facade.ICommonBattleTeamFacade Common.Battle.ICommonBattleFacade.Teams { get { return Teams; } }
        
        //--------------------------------------------------------------------------------------------------------------
        public Common.Battle.Facade.IClientBattleCommanderFacade Commanders { get; private set; }
        Common.Battle.Facade.ICommonBattleCommanderFacade Common.Battle.ICommonBattleFacade.Commanders { get { return Commanders; } }
        
        //--------------------------------------------------------------------------------------------------------------
        public Common.Battle.Facade.IClientBattleTroopFacade Troops { get; private set; }
        Common.Battle.Facade.ICommonBattleTroopFacade Common.Battle.ICommonBattleFacade.Troops
        {
            get { return Troops; }
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public IClientArtifactFacade Artifacts { get; private set; }
        Common.IArtifactFacade Common.Battle.ICommonBattleFacade.Artifacts
        {
            get { return Artifacts; }
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public IClientResearchFacade Research { get; private set; }
        
        Common.IResearchFacade Common.Battle.ICommonBattleFacade.Research
        {
            get { return Research; }
        }

        //--------------------------------------------------------------------------------------------------------------
        public Common.Game.GameMode GameMode
        {
            get { return _battleState.GameMode; }
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public string Serialize()
        {
            // Only the battle state is serialized, not the sub-facades or this object.
            return _jsonSerializer.ToJson(this._battleState);
        }

        //--------------------------------------------------------------------------------------------------------------
        public void ReplaceState(IBattleState state, bool silent)
        {
            // The state is cleared, then the incoming state is turned into JSON and written over
            // the existing object. The existing instance is kept rather than replaced by the
            // argument.
            _battleState.Clear();
            _jsonSerializer.FromJsonOverwrite(_jsonSerializer.ToJson(state), this._battleState);
            
            // Entities are rebuilt from the copied state before the map swap. The argument's map
            // and the silent flag are forwarded to the level facade's ReplaceMap.
            MapEntities.RebuildEntities();
            Level.ReplaceMap(state.Map, silent);
        }
        
       //---------------------------------------------------------------------------------------------------------------
        public MusicType GetMusic()
        {
            // The defender's during-battle music wins unless it is None or the raw value 255.
            // Otherwise the map metadata's music is used, again skipping 255 and falling back to
            // None. For example, defender None with map music M (not 255) gives M, and 255 in both
            // places gives None.
            return Commanders.Defender.BattleMusic.DuringBattle != MusicType.None && Commanders.Defender.BattleMusic.DuringBattle != (MusicType)255
                ? Commanders.Defender.BattleMusic.DuringBattle 
                : Level.GetMap().Metadata.TypeOfMusic != (MusicType)255 ? Level.GetMap().Metadata.TypeOfMusic : MusicType.None;
        }

        public void Deserialize(string json)
        {
            _battleState.Clear();
            // A fresh BattleState carrying only the current Id is written over the state first.
            // This resets fields the incoming JSON may leave out while keeping the same Id.
            _jsonSerializer.FromJsonOverwrite(_jsonSerializer.ToJson(new Common.Battle.States.BattleState(_battleState.Id)), this._battleState);
            // The supplied JSON is then layered on top. Unlike ReplaceState, the map is handed on
            // from the state just loaded, with silent fixed to false.
            _jsonSerializer.FromJsonOverwrite(json, this._battleState);
            MapEntities.RebuildEntities();
            Level.ReplaceMap(_battleState.Map, false);
        }
    }
}
