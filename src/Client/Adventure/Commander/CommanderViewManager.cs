/*
 * Keeps the client's visual representation of adventure-map commanders in step with the
 * simulation. Each commander id gets a CommanderViewFogActor, which receives CreateOrGetView and
 * DestroyCommanderView as callbacks, so pooled views are spawned and despawned through the actor
 * rather than directly by command handlers. Initialize starts a coroutine that registers every
 * living commander plus those remembered in the fog-of-war memory cache, then subscribes to the
 * facade's commander commands. Removal happens in stages: FlagViewForDestruction marks the actor
 * and caches its look, DestroyView plays any death effect, and ImmediatelyDestroyView finally
 * despawns the view. Dispose unsubscribes and despawns everything without effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander
{
    /// <summary>
    /// State lives in two dictionaries keyed by commander id: one of fog actors and one of spawned
    /// views. An id can have an actor but no view until the actor asks CreateOrGetView for one.
    /// </summary>
    public class CommanderViewManager : ICommanderViewManager, IInitializable, IDisposable
    {
        /// <summary>
        /// Raised with the commander id at the end of CreateOrGetView, even when no view could be
        /// spawned for the usage type. OnViewRemoved is raised only by Remove, after a view goes
        /// back to the pool.
        /// </summary>
        public Action<int> OnViewAdded { get; set; }
        public Action<int> OnViewRemoved { get; set; }
        /// <summary>
        /// Raised by AddView after a new actor is registered. OnFogActorRemoved is raised only by
        /// ImmediatelyDestroyView, when the actor is disposed and dropped.
        /// </summary>
        public Action<int> OnFogActorAdded { get; set; }
        public Action<int> OnFogActorRemoved { get; set; }

        private readonly IWielderLookup _wielderLookup;
        private readonly IFactionLookup _factionLookup;
        private CommanderViewMonoContainer.Pool _commanderPool;
        private IClientAdventureFacade _adventureFacade;
        private readonly ICartographyConverter _converter;
        private ISceneLoadingWaiter _loadingWaiter;
        private IAsyncTaskProcessor _taskProcessor;
        private ISpecialEffectsManager _effectsManager;
        private ISoundManager _soundManager;
        private ITutorialManager _tutorialManager;
        private readonly ICommanderViewPrefabLoader _commanderViewPrefabLoader;
        private readonly ILog _log;
        private readonly IFogOfWarMemoryCache _fogOfWarMemoryCache;
        /// <summary>
        /// True from Initialize until the creation coroutine ends. While it is set, DestroyView
        /// skips sounds and death effects and tears down at once.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Holds only views that CreateOrGetView actually spawned; Remove returns each one to
        /// _commanderPool.
        /// </summary>
        private Dictionary<int, CommanderViewMonoContainer> _commanders = new Dictionary<int, CommanderViewMonoContainer>();
        /// <summary>
        /// Every value added here is a CommanderViewFogActor, which Dispose relies on when it casts
        /// each entry.
        /// </summary>
        private Dictionary<int, IFogActor> _fogActors = new Dictionary<int, IFogActor>();

        // DANGER FOR PERFORMANCE!! DO NOT RUN ANY CHECKS THAT WOULD BE OK TO DO SEQUENTIALLY IN THIS LOOP. MAKE THIS THE LAST HAMMER BLOW POSSIBLE, NOT THE FIRST. 
        public int MovingCommanderId
        {
            get
            {
                // Stays -1 when no view is in the Move state. With several moving views, the first
                // one in dictionary enumeration order wins.
                int movingCommanderId = -1;
                foreach (KeyValuePair<int, CommanderViewMonoContainer> kvp in _commanders)
                {
                    if (kvp.Value.CommanderView.LatestViewState == CommanderViewStateType.Move)
                    {
                        movingCommanderId = kvp.Key;
                        break;
                    }
                }

                return movingCommanderId;
            }
        }
        
        /// <summary>
        /// Zenject fills every dependency; the constructor only stores them.
        /// </summary>
        [Inject]
        public CommanderViewManager(IWielderLookup wielderLookup, IFactionLookup factionLookup, CommanderViewMonoContainer.Pool commanderPool, IClientAdventureFacade adventureFacade, 
            ICartographyConverter converter, ISceneLoadingWaiter loadingWaiter, IAsyncTaskProcessor taskProcessor, ISpecialEffectsManager effectsManager, 
            ISoundManager soundManager, ITutorialManager tutorialManager, ICommanderViewPrefabLoader commanderViewPrefabLoader,
            ILog log, IFogOfWarMemoryCache fogOfWarMemoryCache)
        {
            _wielderLookup = wielderLookup;
            _factionLookup = factionLookup;
            _commanderPool = commanderPool;
            _adventureFacade = adventureFacade;
            _converter = converter;
            _loadingWaiter = loadingWaiter;
            _taskProcessor = taskProcessor;
            _effectsManager = effectsManager;
            _soundManager = soundManager;
            _tutorialManager = tutorialManager;
            _commanderViewPrefabLoader = commanderViewPrefabLoader;
            _log = log;
            _fogOfWarMemoryCache = fogOfWarMemoryCache;
        }

        public void Initialize()
        {
            // Set before the coroutine starts, so removals that arrive during creation skip
            // effects in DestroyView.
            _isLoading = true;
            
            // The scene-loading waiter holds loading open under this label until the completion
            // callback completes the async, after the last yield of CreateCommanders.
            Async creationAsync = new Async();
            _loadingWaiter.WaitFor(creationAsync, "Spawning Wielders");
            // The completion callback clears _isLoading before completing the async, so anything
            // that waits on the load sees normal destroy behaviour.
            _taskProcessor.Process(CreateCommanders(), () =>
            {
                _isLoading = false;
                creationAsync.Complete();
            });
            
            // Handlers are attached after creation starts. A commander added while the coroutine
            // runs is guarded by AddView's duplicate check, so it gets only one actor.
            _adventureFacade.Commands.OnCommanderAdded += HandleCommanderAdded;
            _adventureFacade.Commands.OnCommanderRemoved += HandleCommanderRemoved;
            _adventureFacade.Commands.OnCommanderInternalStateChanged += HandleCommanderInternalStateChanged;
            _adventureFacade.Commands.OnCommanderConverted += HandleCommanderConverted;
        }

        /// <summary>
        /// Registers one commander per frame by yielding after each AddView, which spreads actor
        /// creation across frames.
        /// </summary>
        private IEnumerator CreateCommanders()
        {
            foreach (ICommanderState commander in _adventureFacade.Commanders.All)
            {
                // Dead and Hidden commanders are skipped here because the add is not forced.
                AddView(commander);
                yield return null;
            }
            
            // We also need to ensure that any previously destroyed commanders are in the fog of war memory cache and currently visible
            int createdCount = 0;
            // Rebuilds bodies for commanders that died while their view was still remembered, so
            // the player keeps seeing them until the fog reveals the change.
            foreach (FogOfWarMemoryCache.DestroyedCommander destroyedCommander in _fogOfWarMemoryCache.DestroyedCommanders)
            {
                // If for some reason the commander still exists in the simulation in a visible state (BUG), then we don't need to create it on both ends 
                if (!HasView(destroyedCommander.CommanderState.Id))
                {
                    // This writes into the cached state object, so the fog actor built next uses
                    // the death position.
                    destroyedCommander.CommanderState.Position = destroyedCommander.PositionAtDeath; // Make sure the position is set to the last known position for bodies 
                    // Forced so the Dead state filter in AddView does not reject it. This relies
                    // on the HasView check above.
                    AddView(destroyedCommander.CommanderState, true);
                    // GetFogActor returns the actor that AddView just registered. The count only
                    // includes ids whose actor has the expected type.
                    if (GetFogActor(destroyedCommander.CommanderState.Id) is CommanderViewFogActor newFogActor)
                    {
                        createdCount++;
                        newFogActor.HandleIsVisible(); // Might not actually be visible in the fog of war yet, but that's okay it will be shortly after the level loads
                        newFogActor.IsFlaggedForDestruction = true; // We need to mark it for destruction so if the commander refocillates it will be destroyed 
                        // If the commander refocillates it will be destroyed because now they are considered visible in the fog of war, but they haven't been destroyed on the simulation side so they return to being visible 
                        // We can then destroy them on the viewside 
                        // That way instead of simply appearing to respawn for the player watching the game, there is some indication as to what happened on the simulation end, same as before, but across time. 
                        // This makes sense because since commanders are not allowed to change heroes we should be safe to cache their reference and recreate their looks
                    }
                }
            }
            // Count() enumerates the cached collection a second time just for the log line.
            _log.Info($"CommanderViewManager created {createdCount} of {_fogOfWarMemoryCache.DestroyedCommanders.Count()} PREVIOUSLY DESTROYED commander fog actors");
        }

        /// <summary>
        /// Unsubscribes first so no command handler can add or flag an actor while the dictionaries
        /// are torn down.
        /// </summary>
        public void Dispose()
        {
            _adventureFacade.Commands.OnCommanderAdded -= HandleCommanderAdded;
            _adventureFacade.Commands.OnCommanderRemoved -= HandleCommanderRemoved;
            _adventureFacade.Commands.OnCommanderInternalStateChanged -= HandleCommanderInternalStateChanged;
            _adventureFacade.Commands.OnCommanderConverted -= HandleCommanderConverted;
            
            // Views go straight back to the pool with no effects and no OnViewRemoved events.
            foreach (CommanderViewMonoContainer view in _commanders.Values)
            {
                _commanderPool.Despawn(view);
            }
            
            _commanders.Clear();
            
            // The cast holds because AddView is the only place that fills _fogActors.
            foreach (KeyValuePair<int, IFogActor> fogActor in _fogActors)
            {
                ((CommanderViewFogActor)fogActor.Value).Dispose();
            }
            _fogActors.Clear();
        }

        /// <summary>
        /// Handles a conversion by discarding the old actor and view regardless of the destruction
        /// flag. It then builds a fresh actor and view, so the prefab chosen in CreateOrGetView
        /// matches the converted usage, and plays the transform effect on it.
        /// </summary>
        private void HandleCommanderConverted(ConvertCommanderCommand.Response convertResponse)
        {
            ICommanderState commanderState = _adventureFacade.Commanders.Get(convertResponse.CommanderId);

            if (commanderState != null)
            {
                // forceDestroy bypasses the IsFlaggedForDestruction check, so the old actor and
                // view go away right now.
                ImmediatelyDestroyView(commanderState.Id, true);
                AddView(commanderState);
                // Asks for the view directly instead of waiting for the fog actor, because the
                // transform effect needs a view to play on.
                CommanderViewMonoContainer view = CreateOrGetView(GetFogActor(commanderState.Id) as CommanderViewFogActor);
                _effectsManager.Apply((ushort)AdventureSpecialEffectType.WielderTransform, view.CommanderView, false);
            }
        }
        
        private void HandleCommanderRemoved(OnCommanderRemovedPayload payload)
        {
            // WasKilled decides later in DestroyView whether death sounds and effects play.
            FlagViewForDestruction(payload.CommanderId, payload.WasKilled);
        }

        private void HandleCommanderAdded(ICommanderState commanderState)
        {
            AddView(commanderState);
        }
        
        /// <summary>
        /// Registers a fog actor, never a view. Without forced, Dead or Hidden commanders are
        /// ignored and existing ids only lose their destruction flag. A forced add skips both
        /// checks.
        /// </summary>
        private void AddView(ICommanderState commanderState, bool forced = false)
        {
            if (!forced)
            {
                if (commanderState.InternalState == CommanderInternalState.Dead ||
                    commanderState.InternalState == CommanderInternalState.Hidden)
                {
                    return;
                }
            }
            
            // A duplicate add for an existing view or fog actor does not build a second actor; it
            // only cancels a pending destruction, for example when a hidden commander shows again.
            if (!forced && (HasView(commanderState.Id) || _fogActors.ContainsKey(commanderState.Id)))
            {
                if (_fogActors.TryGetValue(commanderState.Id, out IFogActor commanderViewFogActor))
                {
                    if (commanderViewFogActor is CommanderViewFogActor actor)
                    {
                        if (actor.IsFlaggedForDestruction)
                        {
                            UnFlagViewForDestruction(commanderState.Id);
                        }
                    }
                }
                return;
            }

            // The actor receives the two callbacks through which it later creates and destroys the
            // pooled view.
            var newActor = new CommanderViewFogActor(commanderState, _converter, CreateOrGetView, DestroyCommanderView);
            
            // A forced add throws if an actor for this id already exists; Dictionary.Add rejects
            // duplicate keys.
            _fogActors.Add(commanderState.Id, newActor);
            OnFogActorAdded.SafeInvoke(commanderState.Id);
        }
        
        /// <summary>
        /// Returns the existing view if one exists; otherwise it picks a prefab by usage. Playable
        /// commanders use the prefab loader. AsHostile shows its first troop and AsRandomHostile
        /// its most valuable troop, unless the memory cache has a saved troop reference. Any other
        /// usage leaves monoContainer null, so nothing is stored, yet OnViewAdded is still raised.
        /// </summary>
        private CommanderViewMonoContainer CreateOrGetView(CommanderViewFogActor commanderFogActor)
        {
            ICommanderState commanderState = commanderFogActor.Commander;
            
            if (HasView(commanderState.Id))
            {
                return GetView(commanderState.Id);
            }
            
            ITeamState commanderTeam = _adventureFacade.Teams.Get(commanderState.TeamId);

            CommanderUsageType usage = _adventureFacade.Commanders.GetDefinition(commanderState).Usage;
            
            CommanderViewMonoContainer monoContainer = null;
            
            ICommanderDefinition definition = _wielderLookup.Get(commanderState.Reference);
            
            // Cached data exists only for commanders recorded by FlagViewForDestruction and not
            // yet cleared, so a recreated body keeps the unit it had before.
            FogOfWarMemoryCache.DestroyedCommander destroyedCommander = _fogOfWarMemoryCache.GetDestroyedCommander(commanderState.Id);
            bool hasDestroyedCommanderData = destroyedCommander != null;
            
            if (usage.IsPlayable())
            {
                monoContainer = _commanderPool.Spawn(commanderTeam, commanderState, _commanderViewPrefabLoader.Load(commanderTeam, commanderState), definition, usage);
            }
            else
            {
                TroopReference troopReference;
                
                switch (usage)
                {
                    case CommanderUsageType.AsHostile:
                    {
                        if (!hasDestroyedCommanderData)
                        {
                            // The first troop returned decides the look. With no troops, a fixed
                            // fallback reference is used and an error is logged to both logs.
                            var troops = _adventureFacade.Troops.GetForCommander(commanderState.Id);
                            ITroopState mostValuableTroopState = troops.FirstOrDefault();
                            troopReference = mostValuableTroopState?.Reference ?? new TroopReference(
                                1, 0, TroopUpgradeType.Vanilla);
                            if (mostValuableTroopState == null)
                            {
                                var errorMessage = $"Hostile at position:{commanderState.Position}. with Id:{commanderState.Id}. Does not seem to have any troops at all! CommanderReference: {definition.GetReference().Name}";
                                _log.Error(errorMessage);
                                Debug.LogError(errorMessage);
                            }
                        }
                        else
                        {
                            troopReference = destroyedCommander.ViewTroopReference;
                        }

                        IVisualUnitDefinition unitDefinition = _factionLookup.GetUnitVisualDefinition(troopReference);

                        if (unitDefinition.AdventurePrefab == null)
                        {
                            Debug.Log($"No Adventure Prefab is set for {troopReference}. This needs to be fixed by a developer!");
                        }
                        
                        // The freshly instantiated prefab is wrapped in an already completed
                        // async, so Spawn takes the same input shape as the asynchronous loader
                        // path.
                        var unitPrefab = UnityEngine.Object.Instantiate(unitDefinition.AdventurePrefab);
                        monoContainer = _commanderPool.Spawn(commanderTeam, commanderState,
                            Async<GameObject>.MakePrecompleted(unitPrefab), definition
                            , usage);  

                        // Storing the chosen troop on the actor lets FlagViewForDestruction hand
                        // it to the memory cache, and then a later reload shows the same unit.
                        commanderFogActor.ViewTroopReference = troopReference;
                        break;
                    }
                    case CommanderUsageType.AsRandomHostile:
                        if (!hasDestroyedCommanderData)
                        {
                            IEnumerable<ITroopState> troops = _adventureFacade.Troops.GetForCommander(commanderState.Id);
                            // The choice uses the SingleStacks method from the faction lookup,
                            // over the references of all troops of this commander.
                            troopReference = _factionLookup.GetMostValuableTroop(troops.Select(x => x.Reference), ValuableTroopMethod.SingleStacks);
                        }
                        else
                        {
                            troopReference = destroyedCommander.ViewTroopReference;
                        }
                        
                        IVisualUnitDefinition randomHostileUnitDefinition = _factionLookup.GetUnitVisualDefinition(troopReference);

                        if (randomHostileUnitDefinition.AdventurePrefab == null)
                        {
                            Debug.Log($"No Adventure Prefab is set for {troopReference}. This needs to be fixed by a developer!");
                        }
                        
                        var randomHostilePrefab = UnityEngine.Object.Instantiate(randomHostileUnitDefinition.AdventurePrefab);
                        monoContainer = _commanderPool.Spawn(commanderTeam, commanderState,
                            Async<GameObject>.MakePrecompleted(randomHostilePrefab), definition,
                            usage);

                        commanderFogActor.ViewTroopReference = troopReference;
                        break;
                }
            }
            
            if (monoContainer != null)
            {
                // The HasView check at the top ensures this Add never meets an existing key.
                _commanders.Add(commanderState.Id, monoContainer);
            }
            
            OnViewAdded.SafeInvoke(commanderState.Id);
            
            return monoContainer;
        }
        
        /// <summary>
        /// Decides whether a removed commander's view goes at once or stays until its fog actor
        /// calls DestroyCommanderView. With a view present, it goes at once if the actor is Visible
        /// or the commander is not empty by GetIsEmpty. Without a view, it always goes at once.
        /// </summary>
        private void FlagViewForDestruction(int commanderId, bool isDeath)
        {
            bool shouldDestroyImmediately = false;
            
            _fogActors.TryGetValue(commanderId, out IFogActor commanderViewFogActor);
            
            if (HasView(commanderId))
            {
                if (commanderViewFogActor != null && commanderViewFogActor.Status == FogAffectableStatus.Visible || 
                    !((CommanderViewFogActor)commanderViewFogActor).Commander.GetIsEmpty())
                {
                    shouldDestroyImmediately = true;
                }
            }
            else
            {
                shouldDestroyImmediately = true;
            }
            
            if (commanderViewFogActor is CommanderViewFogActor actor)
            {
                // The actor's look and tile are always cached here. When destruction is immediate,
                // DestroyView removes the entry again in the same call, so only deferred removals
                // stay cached.
                _fogOfWarMemoryCache.AddDestroyedCommander(actor.Commander, actor.ViewTroopReference, actor.CurrentTilePos);
                actor.IsFlaggedForDestruction = true;
            }

            if (shouldDestroyImmediately)
            {
                // The returned async is ignored; the final teardown runs in its continuation.
                DestroyView(commanderId, isDeath);
            }
        }
        
        /// <summary>
        /// Reverses a pending destruction: it drops the cached body, clears the flag so
        /// ImmediatelyDestroyView will keep the actor, and plays the appear effect on the current
        /// view.
        /// </summary>
        private void UnFlagViewForDestruction(int commanderId)
        {
            if (_fogActors.TryGetValue(commanderId, out var fogActor))
            {
                if (fogActor is CommanderViewFogActor actor)
                {
                    _fogOfWarMemoryCache.RemoveDestroyedCommander(commanderId);
                    actor.IsFlaggedForDestruction = false;
                    _effectsManager.Apply((ushort)AdventureSpecialEffectType.ActorDissapeEffect, GetView(commanderId).CommanderView, false);
                    return;
                }
            }
            Debug.LogWarning($"Tried to un-flag view destruction for commander with id: {commanderId}. But it has no fog actor");
        }

        /// <summary>
        /// Called by a fog actor. isDeath is false, so no death sound or effect plays. If the actor
        /// is not flagged, ImmediatelyDestroyView leaves both actor and view in place.
        /// </summary>
        private void DestroyCommanderView(ICommanderState commanderState)
        {
            DestroyView(commanderState.Id, false);
        }
        
        /// <summary>
        /// Plays an effect only when not loading, a view exists, and its actor is Visible. With
        /// isDeath, playable commanders get two sounds and their definition's death effect and mark
        /// the tutorial check, and hostiles get the hostile sound and HostileDie. Teardown and the
        /// tutorial check run when the effect's async completes, or at once when it is
        /// precompleted.
        /// </summary>
        private Async DestroyView(int commanderId, bool isDeath)
        {
            Async effectsAsync = null;
            bool wasPlayableCommander = false;
            
            // Cleared before any effect, so a body is never cached for a commander that this call
            // is destroying.
            _fogOfWarMemoryCache.RemoveDestroyedCommander(commanderId);

            if (!_isLoading && HasView(commanderId) &&
                _fogActors.TryGetValue(commanderId, out IFogActor actor) &&
                actor.Status == FogAffectableStatus.Visible)
            {
                CommanderViewMonoContainer monoContainer = GetView(commanderId);

                AdventureSpecialEffectType effect = AdventureSpecialEffectType.None;

                if (isDeath)
                {
                    if (monoContainer.CommanderView.Usage.IsPlayable())
                    {
                        ICommanderDefinition definition = monoContainer.CommanderView.Definition;
                        _soundManager.PostEvent("Adventure_CommanderDeath");
                        _soundManager.PostEvent(definition.CreateAudioKey("Death"));
                        effect = definition.DeathEffect;
                        wasPlayableCommander = true;
                    }
                    else if (monoContainer.CommanderView.Usage == CommanderUsageType.AsHostile || monoContainer.CommanderView.Usage == CommanderUsageType.AsRandomHostile)
                    {
                        _soundManager.PostEvent("Adventure_HostileDeath");
                        effect = AdventureSpecialEffectType.HostileDie;
                    }
                }
                
                // EmptyEffect skips the effects manager and completes at once. Any other value,
                // None included, goes to Apply.
                effectsAsync = effect == AdventureSpecialEffectType.EmptyEffect
                    ? Async.MakePrecompleted()
                    : _effectsManager.Apply((ushort)effect, monoContainer.CommanderView);
            }
            else
            {
                effectsAsync = Async.MakePrecompleted();
            }

            effectsAsync.Then(() =>
            {
                // Without forceDestroy, an actor is removed only if it is still flagged. An
                // UnFlagViewForDestruction during the effect therefore keeps the commander.
                ImmediatelyDestroyView(commanderId);
                CheckForTutorial(commanderId, wasPlayableCommander);
            });
            
            return effectsAsync;
        }
        
        /// <summary>
        /// Shows the commander-defeated tutorial only for a playable commander of the local team in
        /// control, while the game is started and the local team is current. It skips commanders
        /// covered by a CommanderCantDie lose condition, which have their own prompt. The state is
        /// looked up again, so it needs the simulation to still know the id.
        /// </summary>
        private void CheckForTutorial(int commanderId, bool wasPlayableCommander)
        {
            bool shouldCheck = true;
            ICommanderState deadCommander = _adventureFacade.Commanders.Get(commanderId);

            // We don't want to check the loss of a commander that is already defined as a Lose Condition - They get their own tutorial prompt
            if (deadCommander != null)
            {
                if (_adventureFacade.Level.GetMap().Metadata.LoseConditionDefinitions.FirstOrDefault(x =>    x.Team == deadCommander.TeamId 
                                                                                                        && x.Type == LoseConditionType.CommanderCantDie
                                                                                                        && x.Commander == deadCommander.Reference) != null)
                {
                    shouldCheck = false;
                }
            }

            if (wasPlayableCommander &&
                _adventureFacade.IsGameStarted &&
                _adventureFacade.Teams.IsCurrentLocal &&
                shouldCheck &&
                deadCommander != null &&
                deadCommander.TeamId == _adventureFacade.Teams.LocalTeamInControlId) // Only if it's a commander being defeated for the first time by the current player 
            {
                _tutorialManager.ShowTutorial(TutorialType.CommanderDefeated);
            }
        }
        
        /// <summary>
        /// With a fog actor present, nothing happens unless forceDestroy is set or the actor is
        /// flagged; then the actor is disposed, dropped and its view removed. With no actor, any
        /// view is removed directly.
        /// </summary>
        private void ImmediatelyDestroyView(int commanderId, bool forceDestroy=false)
        {
            if (_fogActors.TryGetValue(commanderId, out IFogActor commanderViewFogActor))
            {
                if (commanderViewFogActor is CommanderViewFogActor actor)
                {
                    if (forceDestroy || actor.IsFlaggedForDestruction)
                    {
                        actor.Dispose();
                        _fogActors.Remove(commanderId);
                        OnFogActorRemoved.SafeInvoke(commanderId);
                        Remove(commanderId);
                    }
                }
                return;
            }

            Remove(commanderId);
        }
        
        /// <summary>
        /// Does nothing when there is no view, so calling it twice for one id is harmless.
        /// </summary>
        private void Remove(int commanderId)
        {
            if (HasView(commanderId))
            {
                _commanderPool.Despawn(_commanders[commanderId]);
                _commanders.Remove(commanderId);
                OnViewRemoved.SafeInvoke(commanderId);
            }
        }
           
        /// <summary>
        /// Dead and Hidden differ only in the isDeath flag, which controls death sounds and
        /// effects. Every other state goes through AddView, which creates a missing actor or
        /// cancels a pending destruction.
        /// </summary>
        private void HandleCommanderInternalStateChanged(ICommanderState state)
        {
            switch (state.InternalState)
            {
                case CommanderInternalState.Dead:
                    FlagViewForDestruction(state.Id, true);
                    break;
                case CommanderInternalState.Hidden:
                    FlagViewForDestruction(state.Id, false);
                    break;
                case CommanderInternalState.Default:
                default:
                    AddView(state);  // Will update the Target State of the View 
                    break;
            }
        }

        public bool HasView(int commanderId)
        {
            return _commanders.ContainsKey(commanderId);
        }
        
        /// <summary>
        /// Returns the dictionary's live Values collection rather than a copy, so adding or
        /// removing actors while a caller enumerates it throws.
        /// </summary>
        public IEnumerable<IFogActor> GetFogOfWarActors()
        {
            return _fogActors.Values;
        }
        
        /// <summary>
        /// Returns null when the id has no actor, as happens for Dead or Hidden commanders that
        /// were never added.
        /// </summary>
        public IFogActor GetFogActor(int commanderId)
        {
            if (!_fogActors.TryGetValue(commanderId, out var fogActor))
            {
                return null;
            }
            return fogActor;
        }
        
        /// <summary>
        /// Copies the ids into a new array, so callers may keep it while views change.
        /// </summary>
        public int[] GetViews()
        {
            return _commanders.Keys.ToArray();
        }
        
        /// <summary>
        /// Returns null when no view was spawned for the id.
        /// </summary>
        private CommanderViewMonoContainer GetView(int commanderId)
        {
            CommanderViewMonoContainer view = null;

            if (_commanders.TryGetValue(commanderId, out CommanderViewMonoContainer commander))
            {
                view = commander;
            }

            return view;
        }
        
        /// <summary>
        /// Returns null without a view. GetViewController below hands out the same CommanderView
        /// object through a different interface.
        /// </summary>
        public ICommanderViewLookup GetViewLookup(int commanderId)
        {
            ICommanderViewLookup view = null;

            if (_commanders.TryGetValue(commanderId, out CommanderViewMonoContainer commander))
            {
                view = commander.CommanderView;
            }

            return view;
        }

        public ICommanderViewController GetViewController(int commanderId)
        {
            ICommanderViewController viewController = null;

            if (_commanders.TryGetValue(commanderId, out CommanderViewMonoContainer commander))
            {
                viewController = commander.CommanderView;
            }
            
            return viewController;
        }
    }
}
