/*
 * Owns the pooled troop views and their status panels for a battle, keyed by troop id. Initialize
 * registers a loading wait, spawns a view and a panel for every troop in the facade, completes the
 * wait, and then subscribes to troop creation, ability deactivation and settings changes. Dispose
 * unsubscribes and despawns everything. Lookups by id return null for unknown troops, which the
 * damage-number manager relies on. The debug stack-size setting is applied when a panel is created
 * and again on every settings change.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Client.Audio;
using Zenject;
using UnityEngine;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Utilities;
using Async = Fennelia.Utilities.Async;

namespace SongsOfConquest.Client.Battle.View
{
    public class BattleViewManager : IBattleViewManager, IInitializable, IDisposable
    {
        private BattleTroopViewMonoContainer.Pool _battleTroopViewPool;
        private BattleTroopStatusPanel.Pool _battleStackSizePool;
        private IClientBattleFacade _battleFacade;
        private ICameraLookup _cameraLookup;

        /// <summary>
        /// One entry per troop id, each holding the pooled view container and status panel spawned
        /// for it.
        /// </summary>
        private readonly Dictionary<int, BattleStackContainer> _containers = new Dictionary<int, BattleStackContainer>();
        private readonly ISceneLoadingWaiter _loadingWaiter;
        private readonly IClientSettings _clientSettings;


        [Inject]
        public BattleViewManager(BattleTroopViewMonoContainer.Pool battleTroopViewPool, 
            BattleTroopStatusPanel.Pool battleStackSizePool, 
            IClientBattleFacade battleFacade, 
            ICameraLookup cameraLookup,
            ISceneLoadingWaiter loadingWaiter,
            IClientSettings clientSettings)
        {
            _battleTroopViewPool = battleTroopViewPool;
            _battleStackSizePool = battleStackSizePool;
            _battleFacade = battleFacade;
            _cameraLookup = cameraLookup;
            _loadingWaiter = loadingWaiter;
            _clientSettings = clientSettings;
        }

        public void Initialize()
        {
            // The wait is registered before spawning and completed after. The loader therefore
            // sees a pending task while the troops are created.
            var async = new Async();
            _loadingWaiter.WaitFor(async, "Spawning Battle Troops");
            
            CreateTroops();
            
            async.Complete();
            // Subscriptions are made after the initial spawn, so later troops arrive only through
            // OnTroopCreated.
            _battleFacade.Commands.OnTroopAbilityDeactivated += HandleAbilityDeactivated;
            _battleFacade.Commands.OnTroopCreated += HandleTroopCreated;
            _clientSettings.OnSettingsChanged += HandleSettingsChanged;
        }
        
        private void HandleSettingsChanged()
        {
            if (_clientSettings.Debug.DisableBattleStackSizes)
            {
                HideStackSizes();
            }
            else
            {
                ShowStackSizes();
            }
        }

        public void Dispose()
        {
            _battleFacade.Commands.OnTroopAbilityDeactivated -= HandleAbilityDeactivated;
            _battleFacade.Commands.OnTroopCreated -= HandleTroopCreated;
            _clientSettings.OnSettingsChanged -= HandleSettingsChanged;
            // Handlers are removed before despawning, so no new views are created during teardown.
            DespawnAll();
        }

        private void HandleTroopCreated(OnTroopCreatedPayload payload)
        {
            CreateTroopView(payload.TroopState);
        }

        private void DespawnAll()
        {
            foreach (var container in _containers.Values)
            {
                _battleTroopViewPool.Despawn(container.ViewContainer);
                _battleStackSizePool.Despawn(container.ViewStatus);
            }

            _containers.Clear();
        }

        private void CreateTroops()
        {
            // With no facade, no troops are spawned.
            if (_battleFacade != null)
            {
                foreach (var troop in _battleFacade.Troops.All)
                {
                    CreateTroopView(troop);
                }
            }
        }

        private void CreateTroopView(IBattleTroopState troop)
        {
            // The manager passes itself to the view container. The battle level size is also
            // handed to every troop view.
            var troopContainer = _battleTroopViewPool.Spawn(troop, _battleFacade.Troops.GetVisualDefinition(troop.Id),
                _battleFacade.Troops.GetAudioDefinition(troop.Id), _battleFacade.Level.Size, this);

            // The status panel takes the troop view spawned just above, so it must be created
            // second.
            var viewStatus = _battleStackSizePool.Spawn(troop, _battleFacade, troopContainer.TroopView, _cameraLookup);
            
            // Dictionary.Add throws if the troop id is already present.
            _containers.Add(troop.Id, new BattleStackContainer{ViewContainer = troopContainer, ViewStatus = viewStatus});
            // The panel is always shown first, then hidden again when the debug setting disables
            // stack sizes.
            viewStatus.Show();
            if (_clientSettings.Debug.DisableBattleStackSizes)
            {
                viewStatus.Hide();
            }
        }
        
        public IBattleTroopView GetTroopView(int id) => GetView(id);
        
        public int GetTroopColor(int id)
        {
            IBattleTroopState troop = _battleFacade.Troops.Get(id);
            ITeamState team = _battleFacade.Teams.Get(troop.TeamId);
            // Neutral teams get -1 instead of a team colour.
            return !team.GetIsNeutral() ? team.Color : -1;
        }
        
        public bool HasTroopView(int id) => GetView(id) != null;

        /// <summary>
        /// BattleSignals calls this once the outcome is decided. A later settings change can show
        /// the panels again.
        /// </summary>
        public void HideStackSizes()
        {
            foreach (var container in _containers.Values)
            {
                container.ViewStatus.Hide();
            }
        }

        private void ShowStackSizes()
        {
            foreach (var container in _containers.Values)
            {
                container.ViewStatus.Show();
            }
        }

        private void HandleAbilityDeactivated(int troopId, bool abilityWasAborted, TroopAbilityType abilityType)
        {
            // Ids with no container are ignored.
            if (_containers.ContainsKey(troopId))
            {
                _containers[troopId].ViewStatus.DisableAbility(abilityWasAborted);
            }
        }

        public BattleTroopView GetView(int id)
        {
            return _containers.ContainsKey(id) ? _containers[id].ViewContainer.TroopView : null;
        }
        
        public IBattleTroopViewPuppet GetTroopViewPuppet(int id)
        {
            return _containers.ContainsKey(id) ? _containers[id].ViewContainer.Puppet : null;
        }

        /// <summary>
        /// A struct is copied on each lookup. Its fields are references, though, so calls through a
        /// copy still reach the pooled objects.
        /// </summary>
        private struct BattleStackContainer
        {
            public BattleTroopViewMonoContainer ViewContainer;
            public BattleTroopStatusPanel ViewStatus;
        }
    }
}
