/*
 * Wraps a map entity's state and its ordered components, and answers questions such as its name,
 * whether it was visited, what an interaction costs and whether a commander may interact with,
 * select or trigger it. State comes in through the constructor and components through
 * SetComponents, which builds a MapEntityComponentCache. Most queries then either look up a
 * component by type in that cache or walk its priority-sorted array. The walks pass each
 * component's MapEntityValidationResult to ShouldInteractOrStop and OR the interact flags together
 * until a result asks to stop. Commander data for movement checks comes from an optionally
 * injected adventure facade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using UnityEngine;
using SongsOfConquest.Client.Gamestate.Facade;

namespace SongsOfConquest.Common.Entities
{
    public class AbstractMapEntity : IMapEntity, IGameActionProvider, IDisposable
    {
        /// <summary>
        /// Passed to each action provider in GetActions so it can build the entity's game actions.
        /// </summary>
        [Inject]
        private DiContainer _container;

        /// <summary>
        /// Injection may leave this null. TryGetInteractingCommander then finds no commander, so
        /// movement checks pass.
        /// </summary>
        [InjectOptional]
        protected ICommonAdventureFacade _adventureFacade;

        public MapEntityCategory Category { get; private set; } = MapEntityCategory.Uncategorized;
        public bool IsVisibleInGame { get; private set; } = true;

        private const string UNKNOWN_ENTITY_KEY = "MapEntities/UnknownEntity";

        
        #region ProtectedMethods

        protected AbstractMapEntity(IMapEntityState state)
        {
            _state = state;
        }
        /// <summary>
        /// Must run before any query that walks the sorted components, because the sorted array is
        /// only built here. Calling it again rebuilds the cache from the new array.
        /// </summary>
        public void SetComponents(IMapEntityComponent[] components)
        {
            _components = components;
            _cache.Create(components);
        }

        public void SetNameKey(string nameKey)
        {
            _nameKey = nameKey;
        }

        public void SetCategory(MapEntityCategory category)
        {
            Category = category;
        }

        public void SetEditorCategory(MapEntityEditorCategory editorCategory)
        {
            EditorCategory = editorCategory;
        }

        public void SetVisibleInGame(bool isVisibleInGame)
        {
            IsVisibleInGame = isVisibleInGame;
        }
        #endregion



        #region PublicProperties
        public IMapEntityState State => _state;

        public string Name => _state.Name;

        public int Id => _state.Id;
        /// <summary>
        /// Asks the components in sorted order and takes the first non-null key. When none gives
        /// one, it falls back to the key set by SetNameKey, which starts as the unknown-entity key.
        /// </summary>
        public string NameKey
        {
            get
            {
                string customNameKey = null;
                foreach(var component in GetSortedComponents())
                {
                    var nameKey = component.GetNameKey();
                    if (nameKey == null) continue;
                    
                    customNameKey = nameKey;
                    break;
                }
                    
                return customNameKey ?? _nameKey;
            }
        }

        /// <summary>
        /// Looks only at the component registered for INameComponent. A null or empty key counts as
        /// absent, and the out value is then left as an empty string.
        /// </summary>
        public bool TryGetCustomNameKey(out string customNameKey)
        {
            customNameKey = string.Empty;
            if(!TryGetComponent<INameComponent>(out var nameComponent)) return false;
            if (string.IsNullOrEmpty(nameComponent.NameKey)) return false;

            customNameKey = nameComponent.NameKey;
            return true;
        }

        public ushort BlueprintId => _state.BlueprintId;

        public bool IsEnabled => _state.IsEnabled;
        
        /// <summary>
        /// Casts the blueprint id to the adventure entity enum. The five wandering calculus entries
        /// are hidden from the minimap, and every other id is shown.
        /// </summary>
        public bool IsVisibleOnMinimap =>
            (AdventureMapEntities)BlueprintId switch
            {
                AdventureMapEntities.WanderingCalculusSpeed => false,
                AdventureMapEntities.WanderingCalculusPower => false,
                AdventureMapEntities.WanderingCalculusValue => false,
                AdventureMapEntities.WanderingCalculusAnimal => false,
                AdventureMapEntities.WanderingCalculusConstruction => false,
                _ => true
            };
        
        public Vector2Int Position => _state.Position;

        public MapEntityEditorCategory EditorCategory { get; private set; }
        /// <summary>
        /// The getter and setter both go straight to the state object, so assigning here replaces
        /// the list the state holds.
        /// </summary>
        public IList<BacteriaReference> Bacterias
        {
            get => _state.Bacterias;
            set => _state.Bacterias = value;
        }
        public IList<BacteriaModifier> BacteriaModifiers
        {
            get => _state.BacteriaModifiers;
            set => _state.BacteriaModifiers = value;
        }

        public List<InteractionStats> InteractionStats => _state.InteractionStats;
        public List<InteractionStats> TriggerStats => _state.TriggerStats;

        public IMapEntityComponent[] AllComponents => _components;

        #endregion
        
        #region ComponentStuff
        
        /// <summary>
        /// Lookups go through the cache, which answers for concrete types and for every interface a
        /// component implements. Before SetComponents, or after Dispose, they find nothing.
        /// </summary>
        public bool HasComponent<T>() where T : IMapEntityComponent => HasComponent(typeof(T));
        public bool HasComponent(Type type) => _cache.Contains(type);

        public T GetComponent<T>() where T : class, IMapEntityComponent => _cache.Get<T>();
        public IMapEntityComponent GetComponent(Type type) => _cache.Get(type);
        
        public bool TryGetComponent<T>(out T component) where T : class, IMapEntityComponent
        {
            component = GetComponent<T>();
            return component != null;
        }
        
        /// <summary>
        /// Reads the per-entity overridable data from the state, not from a component.
        /// </summary>
        public T GetComponentOverridableData<T>() where T : class, IMapEntityComponentOverridableData => _state.GetComponentData<T>();
        
        #endregion
        
        
        #region Details
        
        /// <summary>
        /// Returns true as soon as any component, in priority order, reports a visit by this
        /// interactor.
        /// </summary>
        public bool DidVisit(int interactorId)
        {
            foreach (var component in GetSortedComponents())
            {
                if (component.DidVisit(interactorId))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// FirstOrDefault stops the lazy Select at the first non-null details, so components after
        /// that one are never asked.
        /// </summary>
        public IDetails GetDidVisitDetails(int interactorId) 
            => GetSortedComponents().Select(x => x.GetDidVisitDetails(interactorId)).FirstOrDefault(x => x != null);

        /// <summary>
        /// Every component gets the same payload object. The highest-priority component that
        /// returns non-null details wins.
        /// </summary>
        public IDetails GetPreVisitDetails(int interactorId, bool isGuarded, ScoutingDetailLevel scoutingDetailLevel, string scoutingProvider, bool showInteractInstruction)
        {
            var components = GetSortedComponents();
            var payload = new MapEntityPreVisitPayload()
            {
                InteractorId = interactorId,
                IsGuarded = isGuarded,
                ScoutingDetailLevel = scoutingDetailLevel,
                ScoutingProvider = scoutingProvider,
                ShowInteraction = showInteractInstruction
            };
            return components.Select(x => x.GetPreVisitDetails(payload)).FirstOrDefault(x => x != null);
        }

        #endregion
        /// <summary>
        /// A visited entity costs nothing. Otherwise the cost is the largest amount any component
        /// asks for, starting from zero, so negative requests count as zero. Example: requests of
        /// 1.5 and 3 give 3.
        /// </summary>
        public float GetInteractionCost(int interactorId)
        {
            if(DidVisit(interactorId))
                return 0;
            
            var interactionCost = 0f;
            foreach (var component in GetSortedComponents())
            {
                var requestedCost = component.GetInteractionCost(interactorId);
                if (requestedCost > interactionCost)
                    interactionCost = requestedCost;
            }
            return interactionCost;
        }

        /// <summary>
        /// Example: the results IgnoreAndProceed, InteractAndProceed, IgnoreAndStop give true, and
        /// the walk ends at the third. A leading IgnoreAndStop gives false without asking the rest.
        /// Passing false for validateInteractionCost skips the movement check.
        /// </summary>
        public bool CanInteract(int interactorId, bool validateInteractionCost = true)
        {
            if (validateInteractionCost && !EnoughMovementForInteraction(interactorId))
                return false;
            var finalCanInteract = false;
            foreach (var component in GetSortedComponents())
            {
                var validationResult = component.CanInteract(interactorId);
                ShouldInteractOrStop(validationResult, out var shouldInteract, out var shouldStop);

                finalCanInteract = finalCanInteract || shouldInteract;
                
                if (shouldStop) break;
            }

            return finalCanInteract;
        }

        /// <summary>
        /// Same walk as the other overload, but it always checks movement and returns every result
        /// it looked at. When movement is short it asks no components and returns a single
        /// out-of-moves result marked IgnoreAndStop.
        /// </summary>
        public bool CanInteract(int interactorId, out IEnumerable<MapEntityValidationResult> validations)
        {
            if (!EnoughMovementForInteraction(interactorId))
            {
                validations = new List<MapEntityValidationResult>()
                {
                  new()
                  {
                      Result = MapEntityValidationResult.ResultType.IgnoreAndStop,
                      LocalizationKey = "Common/OutOfMovesNotification",
                      UseSmallerNotification = true,
                  }  
                };
                return false;
            }
                
            var validationList = new List<MapEntityValidationResult>();

            var finalCanInteract = false;
            foreach (var component in GetSortedComponents())
            {
                var validationResult = component.CanInteract(interactorId);
                validationList.Add(validationResult);
                
                ShouldInteractOrStop(validationResult, out var shouldInteract, out var shouldStop);
                
                finalCanInteract = finalCanInteract || shouldInteract;
                
                if (shouldStop) break;
            }
            validations = validationList;
            return finalCanInteract;
        }

        /// <summary>
        /// Passes when no commander is found for the id, when the commander interacts for free, or
        /// when its moves left cover GetInteractionCost. After a visit the cost is 0, so the check
        /// passes.
        /// </summary>
        private bool EnoughMovementForInteraction(int interactorId)
        {
            return !TryGetInteractingCommander(interactorId, out var interactor) || interactor.FreeInteraction ||
                   interactor.MovesLeft >= GetInteractionCost(interactor.Id);
        }

        /// <summary>
        /// All over an empty array is true, so an entity with no components counts as active.
        /// </summary>
        public bool IsActive() => GetSortedComponents().All(t => t.IsActive());

        /// <summary>
        /// Same interact-or-stop walk as CanInteract, applied to each component's CanSelect result
        /// for the team.
        /// </summary>
        public bool CanSelect(int teamId)
        {
            var canSelect = false;
            foreach (var component in GetSortedComponents())
            {
                var result = component.CanSelect(teamId);
                ShouldInteractOrStop(result, out var shouldInteract, out var shouldStop);
                
                canSelect = canSelect || shouldInteract;

                if (shouldStop) break;
            }

            return canSelect;
        }

        /// <summary>
        /// Walks AllComponents in the order they were assigned rather than by priority. Returns
        /// true at the first result that says interact, whatever its stop flag.
        /// </summary>
        public bool CanTrigger(int interactorId, float distance)
        {
            foreach (var component in AllComponents)
            {
                ShouldInteractOrStop(component.CanTrigger(interactorId, distance), out var shouldInteract, out var shouldStop);
                if(shouldInteract) return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the sorted walk with stop handling. Also returns the results it checked, in the
        /// order it checked them.
        /// </summary>
        public bool CanTrigger(int interactorId, float distance, out MapEntityValidationResult[] allValidations)
        {
            var validationList = new List<MapEntityValidationResult>();
            var finalCanInteract = false;
            foreach (var component in GetSortedComponents())
            {
                var validationResult = component.CanTrigger(interactorId, distance);
                validationList.Add(validationResult);
                
                ShouldInteractOrStop(validationResult, out var shouldInteract, out var shouldStop);
                
                finalCanInteract = finalCanInteract || shouldInteract;

                if(shouldStop) break;
            }

            allValidations = validationList.ToArray();
            return finalCanInteract;
        }

      public string TriggerIdentifier { get; }
        /// <summary>
        /// Uses only the component registered for IActionProviderComponent, and only when its
        /// EnableActions is set. A null provider list yields an empty action list.
        /// </summary>
        public IEnumerable<IGameAction> GetActions(int teamId)
        {
            if (TryGetComponent<IActionProviderComponent>(out var actionProvider) && actionProvider.EnableActions)
            {
                var gameActions = new List<IGameAction>();

                var actionProviders = actionProvider.GetActionProviders(teamId);
                if (actionProviders != null)
                    foreach (var provider in actionProviders)
                        gameActions.AddRange(provider.GetMapEntityActions(_container, this));

                return gameActions;
            }

            return Enumerable.Empty<IGameAction>();
        }

        /// <summary>
        /// Maps the four result kinds to two flags. Any other value is logged and leaves both flags
        /// false, so it behaves like IgnoreAndProceed.
        /// </summary>
        protected void ShouldInteractOrStop(MapEntityValidationResult validationResult, out bool shouldInteract, out bool shouldStop)
        {
            shouldInteract = false;
            shouldStop = false;
            
            switch (validationResult.Result)
            {
                case MapEntityValidationResult.ResultType.InteractAndProceed:
                    shouldInteract = true;
                    break;
                case MapEntityValidationResult.ResultType.IgnoreAndStop:
                    shouldStop = true;
                    break;
                case MapEntityValidationResult.ResultType.IgnoreAndProceed:
                    shouldInteract = false;
                    shouldStop = false;                    
                    break;
                case MapEntityValidationResult.ResultType.InteractAndStop:
                    shouldInteract = true;                    
                    shouldStop = true;
                    break;
                default:
                    Debug.Log("Map Entity Validation Result:" + validationResult.Result + " is not handled! Fetch a programmer to fix it!");
                    break;
            }
        }

        /// <summary>
        /// Returns false with a null commander when no facade was injected or the facade has no
        /// commander with that id.
        /// </summary>
        protected bool TryGetInteractingCommander(int interactorId, out ICommanderState interactor)
        {
            if (_adventureFacade == null)
            {
                interactor = null;
                return false;    
            }
            
            interactor = _adventureFacade.Commanders.Get(interactorId);
            return interactor != null;
        }

        #region private

        /// <summary>
        /// Stays the unknown-entity key until SetNameKey runs.
        /// </summary>
        private string _nameKey = UNKNOWN_ENTITY_KEY;

        private IMapEntityState _state;
        private IMapEntityComponent[] _components;

        /// <summary>
        /// Created along with the entity, filled by SetComponents and cleared by Dispose.
        /// </summary>
        private MapEntityComponentCache _cache = new();
        protected IMapEntityComponent[] GetSortedComponents() => _cache.sorted;

        #endregion

        /// <summary>
        /// Clears the component lookups. Afterwards HasComponent returns false and GetComponent
        /// returns null.
        /// </summary>
        public void Dispose()
        {
            _cache?.Dispose();
        }
    }
}
