/*
 * Keeps the adventure map's entity states, live entity objects and per-team map caches in step,
 * and answers ownership, interaction, garrison, income and timing questions about map entities.
 * Every add, remove, enable or disable goes through the level state list, the entity manager and
 * each map cache together, and also updates three component dictionaries keyed by entity id.
 * Ownership and claim data fall back from an entity to its parent, found through an
 * IIsChildComponent. Child lookups read only the child-component dictionary, so an entity counts
 * as a child only once AddState or RebuildEntities has registered it. Teleport and waypoint
 * location maps are built on first request and reused after that.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    /// <summary>
    /// Implements both the facade and the lookup interface, so callers that only need lookups and
    /// callers that mutate entities share the same caches.
    /// </summary>
    public class CommonMapEntityFacade : ICommonMapEntityFacade, IMapEntityLookup
    {
        protected readonly IAdventureState _adventureState;
        private readonly ITeamProvider _teamProvider;
        private readonly ICommonMapEntityManager _entityManager;
        private readonly IResearchProvider _researchProvider;
        private readonly IPartnershipProvider _partnershipProvider;
        private readonly Map.Cache.ICacheManager _cacheManager;
        private readonly IMapEntityManifest _manifest;
        private readonly IFactionLookup _factionLookup;
        private readonly IMapEntityManifestRetriever _detailsRetriever;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly IGameConfig _config;
        private readonly IThreatLevelUtility _threatLevelUtility;

        /// <summary>
        /// Built lazily by GetAllTeleportIdentifiersAndLocations; RebuildEntities resets it to null
        /// so the next call rebuilds it.
        /// </summary>
        private IReadOnlyDictionary<string, Vector2Int> _teleportLocationsCached;
        /// <summary>
        /// Built lazily by GetAllWaypointIdentifiersAndLocations and kept for all later calls.
        /// </summary>
        private Dictionary<string, Vector2Int> _waypointLocationsCached;
        
        // Caching component data stops large performance slowdowns.
        private Dictionary<int, ITeamComponent> _teamComponentCache = new Dictionary<int, ITeamComponent>();
        /// <summary>
        /// Holds claim data per entity id, possibly taken from the parent; a stored null is
        /// returned as is, without a fresh parent lookup.
        /// </summary>
        private Dictionary<int, IClaimableComponent> _claimableComponentCache = new Dictionary<int, IClaimableComponent>();
        /// <summary>
        /// Only entities that actually have an IIsChildComponent get an entry, so GetChildEntities
        /// can scan this dictionary for children.
        /// </summary>
        private Dictionary<int, IIsChildComponent> _childComponentCache = new Dictionary<int, IIsChildComponent>();

        public CommonMapEntityFacade(IAdventureState adventureState, ITeamProvider teamProvider,
            ICommonMapEntityManager entityManager, IResearchProvider researchProvider,
            IPartnershipProvider partnershipProvider,
            Map.Cache.ICacheManager cacheManager, IMapEntityManifest manifest, IFactionLookup factionLookup,
            IMapEntityManifestRetriever detailsRetriever, ILocalizationHandler localizationHandler, 
            IGameConfig config, IThreatLevelUtility threatLevelUtility)
        {
            _adventureState = adventureState;
            _teamProvider = teamProvider;
            _entityManager = entityManager;
            _researchProvider = researchProvider;
            _partnershipProvider = partnershipProvider;
            _cacheManager = cacheManager;
            _manifest = manifest;
            _factionLookup = factionLookup;
            _detailsRetriever = detailsRetriever;
            _localizationHandler = localizationHandler;
            _config = config;
            _threatLevelUtility = threatLevelUtility;
        }

        /// <summary>
        /// Returns the entity manager's live entities, which include disabled ones; callers that
        /// need only enabled entities filter on IsEnabled.
        /// </summary>
        public IEnumerable<IMapEntity> All => _entityManager.GetAll();
        /// <summary>
        /// The persisted states in the level, which are the source RebuildEntities reads from.
        /// </summary>
        public IEnumerable<IMapEntityState> AllStates => _adventureState.LevelState.MapEntityStates;

        /// <summary>
        /// Registers a new state in the level list and the entity manager, and places enabled
        /// entities without ghost data on the map caches and the component dictionaries.
        /// </summary>
        public virtual void AddState(IMapEntityState state)
        {
            // The duplicate check has to come first: the component dictionaries use Add, which
            // throws on a repeated key, and the level list would otherwise hold two states with
            // one id.
            if (Exists(state.Id))
            {
                throw new ArgumentException("Adding map entity state duplicate with id " + state.Id);
            }

            _adventureState.LevelState.MapEntityStates.Add(state);
            _entityManager.Add(state);

            // Disabled states and ghost-overridable states stay out of the map caches and the
            // component dictionaries, so GetChildEntities never returns them and their ownership
            // is resolved live on every call.
            if (state.IsEnabled && state.GetComponentData<IGhostComponentOverridableData>() == null)
            {
                IMapEntity entity = Get(state.Id);
                if (entity != null)
                {
                    foreach (Map.Cache.IAdventureMapEntityCache ownerCache in _cacheManager.AllMapEntityCaches)
                    {
                        ownerCache.AddMapEntity(entity);
                    }
                }
                else
                {
                    Debug.LogError($"No Map Entity was found with id {state.Id}! This is probably a race condition and should be investigated.");
                }

                // GetTeamComponent finds the parent through Get at this moment, so an inherited
                // team is captured only if the parent entity was already added; a null result is
                // stored as well.
                _teamComponentCache.Add(state.Id, GetTeamComponent(state.Id));
                _claimableComponentCache.Add(state.Id, GetClaimableComponent(state.Id));
                IIsChildComponent childComponent = GetIsChildComponent(state.Id);
                if (childComponent != null)
                {
                    _childComponentCache.Add(state.Id, childComponent);
                }
            }
        }

        /// <summary>
        /// Removes the entity from the manager, the level state list, every map cache and all three
        /// component dictionaries; removing an id that is not in a dictionary does nothing.
        /// </summary>
        public virtual void RemoveState(int entityId)
        {
            // Existence is checked against the entity manager, not the state list, so an entity
            // whose state is missing from the list can still be removed.
            if (!Exists(entityId))
            {
                throw new ArgumentException("Trying to remove a map entity that does not exist. State.Id = " + entityId);
            }

            // Remove all the data related to the map entity.
            _entityManager.Remove(entityId);

            // Remove it from the database too. It almost always is auto generated, but sometimes the state is created
            // manually which means there is no state to remove here.
            IMapEntityState state = GetState(entityId);
            // A state that was created directly, rather than listed in the level state, is not in
            // the list, and the null check skips it.
            if (state != null)
            {
                _adventureState.LevelState.MapEntityStates.Remove(state);
            }

            // Remove it from the cache.
            foreach (Map.Cache.IMapEntityMapCache ownerCache in _cacheManager.AllMapEntityCaches)
            {
                ownerCache.RemoveMapEntity(entityId);
            }
            
            // These removals keep the dictionaries consistent with the manager, so later ownership
            // and child queries do not return a removed id.
            _teamComponentCache.Remove(entityId);
            _claimableComponentCache.Remove(entityId);
            _childComponentCache.Remove(entityId);
        }

        /// <summary>
        /// Marks the state enabled and puts the entity back on each team's map cache; the component
        /// dictionaries are left as they are.
        /// </summary>
        public void EnableState(int entityId)
        {
            if (!Exists(entityId))
            {
                throw new ArgumentException("Cannot enable a map entity that does not exist! " + entityId);
            }

            // GetState searches the level state list by id with FirstOrDefault, so the state must
            // be in that list as well as in the manager.
            GetState(entityId).IsEnabled = true;
            foreach (Map.Cache.IAdventureMapEntityCache ownerCache in _cacheManager.AllMapEntityCaches)
            {
                ownerCache.AddMapEntity(Get(entityId));
            }
        }

        /// <summary>
        /// Marks the state disabled and takes it off every map cache so it no longer occupies
        /// tiles; the entity stays in the manager and in the component dictionaries.
        /// </summary>
        public void DisableState(int entityId)
        {
            if (!Exists(entityId))
            {
                throw new ArgumentException("Cannot disable a map entity that does not exist!" + entityId);
            }

            GetState(entityId).IsEnabled = false;
            foreach (Map.Cache.IMapEntityMapCache ownerCache in _cacheManager.AllMapEntityCaches)
            {
                ownerCache.RemoveMapEntity(entityId);
            }
        }

        public bool Exists(int entityId)
        {
            return _entityManager.Exists(entityId);
        }

        /// <summary>
        /// The team's map cache reports -1 for a point with no entity on it.
        /// </summary>
        public bool ExistsAt(int teamId, Vector2Int point)
        {
            Map.Cache.IMapEntityMapCache cache = _cacheManager.GetMapEntityCache(teamId);
            return cache.GetIdAt(point) != -1;
        }

        public virtual IMapEntity Get(int entityId)
        {
            return _entityManager.Get(entityId);
        }

        /// <summary>
        /// Takes the AI lookup when T is IAIMapEntity or a type it can be assigned to; any other
        /// type goes through the normal lookup, and a type that does not match gives null through
        /// the as cast.
        /// </summary>
        public T Get<T>(int entityId) where T : class, IMapEntity
        {
            // Ugly yes but fairly convenient.
            if (typeof(T).IsAssignableFrom(typeof(IAIMapEntity)))
            {
                return _entityManager.GetAI(entityId) as T;
            }

            return Get(entityId) as T;
        }

        public T GetAt<T>(int teamId, Vector2Int point) where T : class, IMapEntity
        {
            return GetAt(teamId, point) as T;
        }

        /// <summary>
        /// Rebuilds the manager and the component dictionaries from the persisted states, for
        /// example after the level state has been replaced wholesale.
        /// </summary>
        public void RebuildEntities()
        {
            _entityManager.Clear();
            _teamComponentCache.Clear();
            _claimableComponentCache.Clear();
            _childComponentCache.Clear();
            // Clearing the teleport cache makes the next teleport query read the rebuilt entities.
            _teleportLocationsCached = null;

            List<IMapEntityState> states = _adventureState.LevelState.MapEntityStates;
            // States are processed in list order, so a child listed before its parent caches team
            // and claim data without the parent's fallback.
            for (int i = 0; i < states.Count; i++)
            {
                IMapEntityState state = states[i];

                // Because the manager was cleared first, a hit here can only be a state with the
                // same id earlier in this same list; the later copy is skipped and the first one
                // is kept.
                IMapEntity mapEntityDuplicate = Get(state.Id);
                if (mapEntityDuplicate != null)
                {
                    Debug.LogError($"Adding map entity state duplicate with id {mapEntityDuplicate.Id} and name {_localizationHandler.GetText(mapEntityDuplicate.NameKey)} at position {mapEntityDuplicate.Position}." +
                                   $" Skipping this object entirely. A coder should investigate why this has been added multiple times.");
                    continue;
                }

                _entityManager.Add(state);
                // Dictionary.Add is safe here only because the duplicate check above ensures each
                // id reaches this point once.
                _teamComponentCache.Add(state.Id, GetTeamComponent(state.Id));
                _claimableComponentCache.Add(state.Id, GetClaimableComponent(state.Id));
                IIsChildComponent childComponent = GetIsChildComponent(state.Id);
                if (childComponent != null)
                {
                    _childComponentCache.Add(state.Id, childComponent);
                }
            }
        }


        /// <summary>
        /// A tile counts only if the team's map cache marks it as an interaction point and the team
        /// may interact with the entity occupying it.
        /// </summary>
        public bool IsInteractionPoint(int teamId, Vector2Int position)
        {
            Map.Cache.IMapEntityMapCache cache = _cacheManager.GetMapEntityCache(teamId);
            return cache.IsInteractionPoint(position) && CanTeamInteractWithMapEntity(teamId, cache.GetIdAt(position));
        }

        public bool CanTeamInteractWithMapEntity(int teamId, int mapEntityId)
        {
            return CanTeamInteractWithMapEntity(teamId, Get(mapEntityId));
        }

        /// <summary>
        /// Applies visibility checks, then rules per category; Artistic and BuildSite are never
        /// interactable, and categories not listed in the switch are always interactable.
        /// </summary>
        public bool CanTeamInteractWithMapEntity(int teamId, IMapEntity mapEntity)
        {
            if (!mapEntity.IsVisibleInGame)
            {
                return false;
            }

            // A story actor that is currently hidden blocks interaction even when the entity
            // itself is visible in game.
            if (mapEntity.TryGetComponent(out IStoryActorComponent storyActorComponent))
            {
                if (!storyActorComponent.GetIsVisible())
                {
                    return false;
                }
            }

            switch (mapEntity.Category)
            {
                case MapEntityCategory.Artistic:
                case MapEntityCategory.BuildSite:
                    return false;
                case MapEntityCategory.Obstacle:
                    // An obstacle is interactable only if it carries an interactable component.
                    return mapEntity.HasComponent<IInteractableComponent>();
                case MapEntityCategory.Building:
                    // Buildings that belong to an unclaimed parent, such as a settlement still
                    // being converted, are blocked before any team check.
                    IMapEntity parentEntity = GetParentEntity(mapEntity);
                    // If parent entity is not claimed, then the building cannot be interacted with.
                    if ((parentEntity != null)
                        && parentEntity.TryGetComponent(out IClaimableComponent claimableComponent)
                        && claimableComponent.Status != MapEntityClaimState.Claimed)
                    {
                        return false;
                    }

                    // This covers both entities with no team (-1) and entities owned by the
                    // neutral team.
                    if (IsOwnedByNeutralTeam(mapEntity.Id))
                    {
                        return false;
                    }

                    // The order of these checks matters: the owner branch comes first, partners
                    // second, and anyone else falls through to the building-state check.
                    int owningTeamId = GetOwningTeamId(mapEntity.Id);
                    if (owningTeamId == teamId)
                    {
                        // Always let the players interact with owned recruitment pools.
                        return mapEntity.HasComponent<IRecruitmentPoolComponent>() 
                            || mapEntity.HasComponent<ITroopStorageComponent>()
                            || mapEntity.HasComponent<ITownPortalBuildingComponent>()
                            || (mapEntity.TryGetComponent(out IIsBuildingComponent building) && building.State == BuildingState.Pillaged);
                    }

                    if (_partnershipProvider.IsInPartnership(owningTeamId, teamId))
                    {
                        // Each partner permission is read from config with false as the default,
                        // so allied rally points and portals stay closed unless enabled.
                        bool coopInteractionValue = _config.GetValue("co-op.allowRecruitingFromAlliedRallyPoint", false);
                        if (coopInteractionValue && mapEntity.HasComponent<IRallyPointRecruitmentPoolComponent>())
                        {
                            return true;
                        }

                        coopInteractionValue = _config.GetValue("co-op.allowUsingAlliedTownPortalBuilding", false);
                        if (coopInteractionValue && mapEntity.HasComponent<ITownPortalBuildingComponent>())
                        {
                            return true;
                        }

                        return false;
                    }

                    // A non-partner team may interact with another team's building only while it
                    // is in the Normal state.
                    if (mapEntity.TryGetComponent(out IIsBuildingComponent buildingComponent))
                    {
                        return buildingComponent.State == BuildingState.Normal;
                    }

                    return false;
                case MapEntityCategory.TownWallGate:
                    // Wall gates are interactable only by teams that are not in a partnership with
                    // the gate's owner.
                    return !_partnershipProvider.IsInPartnership(GetOwningTeamId(mapEntity.Id), teamId);
            }

            return true;
        }

        public Vector2Int[] GetInteractionPoints(int teamId, int mapEntityId)
        {
            Map.Cache.IMapEntityMapCache cache = _cacheManager.GetMapEntityCache(teamId);
            return cache.GetInteractionPoints(mapEntityId);
        }

        public IMapEntity GetAt(int teamId, Vector2Int point)
        {
            Map.Cache.IMapEntityMapCache cache = _cacheManager.GetMapEntityCache(teamId);
            int entityId = cache.GetIdAt(point);
            // An empty tile gives id -1, which is passed straight to Get.
            return Get(entityId);
        }

        public IEnumerable<IMapEntity> GetAllWithinCategory(MapEntityCategory category)
        {
            return _entityManager.GetAllWithinCategory(category);
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntities(int teamId)
        {
            // Uses GetOwningTeamId, so buildings with no team of their own count as owned by their
            // parent's owner.
            return _entityManager.GetAll().Where(x => x.IsEnabled && GetOwningTeamId(x.Id) == teamId);
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntitiesWithinCategory(int teamId, MapEntityCategory category)
        {
            return _entityManager.GetAllWithinCategory(category).Where(x => x.IsEnabled && GetOwningTeamId(x.Id) == teamId);
        }
        
        public IEnumerable<IMapEntity> GetAllOriginallyOwnedEntitiesWithinCategory(int teamId, MapEntityCategory category)
        {
            // Entities whose current owner is -1 or the neutral team are excluded even if their
            // original owner matches.
            return _entityManager.GetAllWithinCategory(category).Where(x => x.IsEnabled && GetOriginalOwningTeamId(x.Id) == teamId && !IsOwnedByNeutralTeam(x.Id));
        }

        /// <summary>
        /// Does a linear search of the level state list; it returns null for ids that exist only in
        /// the manager.
        /// </summary>
        private IMapEntityState GetState(int entityId)
        {
            return _adventureState.LevelState.MapEntityStates.FirstOrDefault(x => x.Id == entityId);
        }
        
        public int GetOriginalOwningTeamId(int entityId)
        {
            // Gives -1 when neither the entity nor its parent chain has claim data.
            return GetClaimableComponent(entityId)?.OriginalOwnerTeamId ?? -1;
        }

        public int GetOwningTeamId(int entityId)
        {
            return GetTeamComponent(entityId)?.TeamId ?? -1;
        }

        public bool IsOwnedByNeutralTeam(int entityId)
        {
            int teamId = GetOwningTeamId(entityId);
            // For example, an entity with no team component anywhere in its parent chain gives -1,
            // which counts as neutral here.
            return teamId == -1 || teamId == _adventureState.NeutralTeam.Id;
        }

        public MapEntityClaimState GetStatus(int entityId)
        {
            // Entities with no claim data are reported as Claimed, which lets callers such as
            // CanTeamInteractWithMapEntity treat them as unrestricted.
            return GetClaimableComponent(entityId)?.Status ?? MapEntityClaimState.Claimed;
        }

        public int GetClaimedTeamId(int entityId)
        {
            return GetClaimableComponent(entityId)?.ClaimedTeamId ?? -1;
        }

        /// <summary>
        /// Checks the dictionary first; on a miss it reads the entity's own component, then
        /// recurses to the parent; a miss is resolved live each time and is not written back.
        /// </summary>
        private ITeamComponent GetTeamComponent(int entityId)
        {
            if (!Exists(entityId))
            {
                return null;
            }

            ITeamComponent teamComponent;
            // A key that holds null is a hit, so the parent fallback is not tried again for it.
            if (!_teamComponentCache.TryGetValue(entityId, out teamComponent))
            {
                IMapEntity entity = Get(entityId);
                teamComponent = entity.GetComponent<ITeamComponent>();
                if (teamComponent == null)
                {
                    // If we didn't get the team, we may still be able to get it from the parent.
                    IMapEntity parent = GetParentEntity(entity);
                    if (parent != null)
                    {
                        teamComponent = GetTeamComponent(parent.Id);
                    }
                }
            }

            return teamComponent;
        }

        /// <summary>
        /// Unlike the other two lookups, this one does not consult a parent: child links belong
        /// only to the entity itself.
        /// </summary>
        private IIsChildComponent GetIsChildComponent(int entityId)
        {
            if (!Exists(entityId))
            {
                return null;
            }
            
            IIsChildComponent childComponent;
            if (!_childComponentCache.TryGetValue(entityId, out childComponent))
            {
                childComponent = Get(entityId).GetComponent<IIsChildComponent>();
            }

            return childComponent;
        }

        /// <summary>
        /// Works like GetTeamComponent but without the Exists check; a missing entity simply gives
        /// null, because Get returns null here.
        /// </summary>
        public IClaimableComponent GetClaimableComponent(int entityId)
        {
            IClaimableComponent claimableComponent;
            if (!_claimableComponentCache.TryGetValue(entityId, out claimableComponent))
            {
                IMapEntity entity = Get(entityId);
                if (entity != null)
                {
                        claimableComponent = entity.GetComponent<IClaimableComponent>();
                    if (claimableComponent == null)
                    {
                        // If we didn't get the claim info, we may still be able to get it from the parent.
                        IMapEntity parent = GetParentEntity(entity);
                        if (parent != null)
                        {
                            claimableComponent = GetClaimableComponent(parent.Id);
                        }
                    }
                }
            }

            return claimableComponent;
        }

        /// <summary>
        /// Prefers the owning team's faction; an entity with no team falls back to its own faction
        /// component, and otherwise gives -1.
        /// </summary>
        public int GetOwningFactionId(int entityId)
        {
            int teamId = GetOwningTeamId(entityId);
            if (teamId != -1)
            {
                // Single requires exactly one team with this id in the adventure state.
                return _adventureState.Teams.Single(x => x.Id == teamId).FactionIndex;
            }

            if (Get(entityId).TryGetComponent(out CommonFactionComponent factionComponent))
            {
                return factionComponent.Faction.FactionIndex;
            }

            return -1;
        }

        /// <summary>
        /// Follows only one level up; recursive callers such as GetComponentOf walk further.
        /// </summary>
        public IMapEntity GetParentEntity(IMapEntity entity)
        {
            if (entity.TryGetComponent(out IIsChildComponent childComponent))
            {
                return Get(childComponent.ParentEntityId);
            }

            return null;
        }

        public IMapEntity GetParentEntity(int entityId)
        {
            return GetParentEntity(Get(entityId));
        }

        /// <summary>
        /// Runs lazily over the child-component dictionary, so only registered children appear, and
        /// the result reflects the dictionary at the time it is enumerated.
        /// </summary>
        public IEnumerable<IMapEntity> GetChildEntities(int entityId)
        {
            return _childComponentCache
                .Where(x => x.Value.ParentEntityId == entityId)
                .Select(x => Get(x.Key));
        }

        /// <summary>
        /// The entity itself is added to its children before filtering, so a town of the requested
        /// blueprint counts itself.
        /// </summary>
        public int CountChildEntitiesOfBlueprint(int entityId, ushort blueprintId, int minLevel)
        {
            List<IMapEntity> entities = GetChildEntities(entityId).ToList();
            entities.Add(Get(entityId));
            
            return entities
                .Where(x => x.BlueprintId == blueprintId) // of the blueprint id.
                .Where(x => x.HasComponent<ILevelComponent>() ? x.GetComponent<ILevelComponent>().Level >= minLevel : true) // check level if applicable
                .Count(); 
        }

        public IEnumerable<IMapEntity> GetAllOfType(ushort blueprintId)
        {
            return _entityManager.GetAll().Where(x => x.IsEnabled && x.BlueprintId == blueprintId);
        }

        /// <summary>
        /// A child entity's own view radius takes priority; only non-children read it from claim
        /// data, and the default is 0.
        /// </summary>
        public int GetViewRadius(int entityId)
        {
            IMapEntity mapEntity = Get(entityId);

            int viewRadius = 0;
            if (mapEntity.TryGetComponent(out IIsChildComponent isChildComponent))
            {
                viewRadius = isChildComponent.ViewRadius;
            }
            else
            {
                if (mapEntity.TryGetComponent(out IClaimableComponent claimableComponent))
                {
                    viewRadius = claimableComponent.ViewRadius;
                }
            }

            return viewRadius;
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntitiesOfType(int teamId, ushort blueprintId)
        {
            return GetAllOfType(blueprintId).Where(x => GetOwningTeamId(x.Id) == teamId);
        }

        /// <summary>
        /// If the team has no partnership, a null partnership is passed on and dereferenced there.
        /// </summary>
        public IEnumerable<IMapEntity> GetAllPartnershipOwnedEntitiesOfType(int teamId, ushort blueprintId)
        {
            IPartnershipState partnership = _partnershipProvider.GetPartnershipByTeamId(teamId);
            return GetAllPartnershipOwnedEntitiesOfType(partnership, blueprintId);
        }
        
        public IEnumerable<IMapEntity> GetAllPartnershipOwnedEntitiesOfType(IPartnershipState partnership, ushort blueprintId)
        {
            // Unowned entities map to team -1, which matches only if the partnership's team list
            // contains -1.
            return GetAllOfType(blueprintId).Where(x => partnership.TeamsInPartnership.Contains(GetOwningTeamId(x.Id)));
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntitiesWithComponent<T>(int teamId) where T : IMapEntityComponent
        {
            return GetAllOwnedEntities(teamId).Where(x => x.HasComponent<T>());
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntitiesInPartnership(int teamId)
        {
            // Entities are gathered per partner team, each filtered to enabled entities that team
            // owns.
            return _partnershipProvider.GetPartnershipByTeamId(teamId).TeamsInPartnership
                .SelectMany(GetAllOwnedEntities);
        }

        public IEnumerable<IMapEntity> GetAllEntitiesWithComponent<T>() where T : IMapEntityComponent
        {
            return All.Where(x => x.HasComponent<T>());
        }

        public IMapEntityBlueprint GetBlueprint(ushort blueprintId)
        {
            return _manifest.GetBlueprint(blueprintId);
        }

        public IMapEntityBlueprint GetBlueprint(AdventureMapEntities entity)
        {
            // The enum value is used directly as the blueprint id.
            return GetBlueprint((ushort)entity);
        }

        public IMapEntityBlueprint[] GetBlueprintsOfCategory(MapEntityCategory category)
        {
            return _manifest.GetAllBlueprints()
                .Where(x => x.Category == category)
                .ToArray();
        }
        
        /// <summary>
        /// Starts from blueprint details priced for the owning team, then overlays live values such
        /// as level, walls and sell value from the entity's components.
        /// </summary>
        public AdventureMapEntityDetails GetDetailsFromId(int entityId)
        {
            IMapEntity entity = Get(entityId);
            AdventureMapEntityDetails details = GetDetailsFromBlueprint(entityId, entity.BlueprintId, GetOwningTeamId(entityId));
            if (entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                details.CurrentLevel = levelComponent.Level;
            }

            if (entity.TryGetComponent(out IWallsComponent wallsComponent))
            {
                details.CurrentWalls = wallsComponent.Level;
            }

            if (entity.TryGetComponent(out IIsBuildingComponent buildingComponent))
            {
                details.HasSellValue = true;
                details.SellValue.Cost = buildingComponent.GetSellValue();
            }
            
            details.Bacterias = entity.Bacterias;
            details.Id = entity.Id;
            // Modifier traces are gathered only when the client debug preference is set to 1;
            // otherwise an empty list is returned.
            bool showExtensiveBacteriaLogs = UnityEngine.PlayerPrefs.GetInt(Client.Settings.ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1;
            details.ModifierTraces = showExtensiveBacteriaLogs ? _adventureState.GetModifierTraces(_adventureState.GetBacteriaOwner(entity.Id, typeof(IMapEntityState)), _localizationHandler, _factionLookup) : new List<string>();
            return details;
        }
        
        /// <summary>
        /// With the default team id of -1 there are no resources and no research, so the retriever
        /// gets null resources and an empty research list.
        /// </summary>
        public AdventureMapEntityDetails GetDetailsFromBlueprint(int entityId, ushort blueprintId, int comparisonTeamId = -1)
        {
            ITeamResourcesState resources = comparisonTeamId == -1 ? null : _teamProvider.Get(comparisonTeamId).Resources;
            List<ResearchTypes> teamResearched = comparisonTeamId == -1 ? new List<ResearchTypes>() : _researchProvider.GetTeamWideAndMapEntityResearch(comparisonTeamId, entityId).Select(x => x.Type).ToList();

            IEnumerable<BuildingRequirementBuilding> availableBuildingsIds = BuildingRequirementValidator.GetAvailableBuildings(_entityManager, entityId);

            IMapEntity parentEntity = GetParentEntity(entityId);

            // Only entities with a parent, such as buildings inside a town, check whether the
            // parent is at its limit for constructions in progress.
            bool isConstructingAtMaxCapacity = false;
            if (parentEntity != null)
            {
                isConstructingAtMaxCapacity = IsConstructingAtMaxCapacity(parentEntity.Id);
            }

            return _detailsRetriever.GetAdventureDetailsFromBlueprint(blueprintId, resources, teamResearched, availableBuildingsIds, isConstructingAtMaxCapacity);
        }

        /// <summary>
        /// Looks for T on the entity, then on its parent, and so on up the chain, returning the
        /// first match or null.
        /// </summary>
        public T GetComponentOf<T>(IMapEntity mapEntity) where T : class, IMapEntityComponent
        {
            if (mapEntity == null)
            {
                return null;
            }

            if (mapEntity.TryGetComponent(out T component))
            {
                return component;
            }

            IMapEntity parentEntity = GetParentEntity(mapEntity);
            if (parentEntity != null)
            {
                return GetComponentOf<T>(parentEntity);
            }

            return null;
        }

        /// <summary>
        /// A stored commander takes priority; otherwise a town with walls above level 1 is defended
        /// by the strongest live commander of the claiming team standing inside its walls.
        /// </summary>
        public ICommanderState GetDefendingCommander(int entityId)
        {
            IMapEntity mapEntity = Get(entityId);
            if (mapEntity == null)
            {
                return null;
            }

            ICommanderStorageComponent storageComponent = mapEntity.GetComponent<ICommanderStorageComponent>();
            if (storageComponent == null)
            {
                return null;
            }

            // Looks up the stored commander id in the adventure state, which gives null if no
            // commander has that id.
            if (storageComponent.HasStoredCommander)
            {
                return _adventureState.Commanders.FirstOrDefault(x => x.Id == storageComponent.StoredCommanderId);
            }

            // Check if in a town which should grab the commander with the best threat level. (But only if it has walls to defend from).
            if (mapEntity.TryGetComponent(out IWallsComponent wallsComponent) 
                && wallsComponent.Level > 1
                && mapEntity.TryGetComponent(out IClaimableComponent claimableComponent))
            {
                List<Vector2Int> pointsWithTown = LevelUpMapEntityWallsCommand.AllPointsWithinTownWithWalls(mapEntity);

                ICommanderState bestCommander = null;
                // Starting at 0 with a strict comparison means a commander with zero threat is
                // never chosen, and on equal threat the first one found is kept.
                float bestCommanderThreatValue = 0f;
                foreach (ICommanderState commander in _adventureState.Commanders)
                {
                    // Skips empty, dead and building-stored commanders as well as those not on the
                    // claiming team.
                    if (commander.GetIsEmpty() || !commander.IsAlive || commander.IsStoredInBuilding() || commander.TeamId != claimableComponent.ClaimedTeamId)
                    {
                        continue;
                    }

                    if (pointsWithTown.Contains(commander.Position))
                    {
                        // Counts only the troops whose parent is this commander, matched on both
                        // parent type and id.
                        float threatValue = _threatLevelUtility.GetThreatValue(commander, _adventureState.Troops.Where(x => x.ParentType == TroopParentType.Commander && x.ParentId == commander.Id));
                        if (threatValue > bestCommanderThreatValue)
                        {
                            bestCommander = commander;
                            bestCommanderThreatValue = threatValue;
                        }
                    }
                }

                return bestCommander;
            }

            return null;
        }
        
        /// <summary>
        /// Returns only an explicitly stored commander, without the town-wall fallback that
        /// GetDefendingCommander uses.
        /// </summary>
        public ICommanderState GetStoredCommander(int entityId)
        {
            IMapEntity entity = Get(entityId);
            ICommanderStorageComponent storageComponent = entity?.GetComponent<ICommanderStorageComponent>();
            if (storageComponent == null || !storageComponent.HasStoredCommander)
            {
                return null;
            }
            
            return _adventureState.Commanders.FirstOrDefault(x => x.Id == storageComponent.StoredCommanderId);
        }

        public ITroopState[] GetStoredTroops(int mapEntityId)
        {
            return GetStoredTroops(Get(mapEntityId));
        }

        public ITroopState[] GetStoredTroops(IMapEntity entity)
        {
            ITroopStorageComponent storageComponent = entity.GetComponent<ITroopStorageComponent>();
            if (storageComponent == null)
            {
                return Array.Empty<ITroopState>();
            }
            
            // Each stored id must match exactly one troop in the adventure state, because Single
            // throws otherwise.
            return storageComponent.StoredTroopIds.Select(x => _adventureState.Troops.Single(troop => troop.Id == x)).ToArray();
        }
        public int GetTroopStorageSlots(int mapEntityId)
        {
            ITroopStorageComponent storageComponent = Get(mapEntityId).GetComponent<ITroopStorageComponent>();
            if (storageComponent == null)
            {
                return 0;
            }

            return storageComponent.UnlockedSlots;
        }
        /// <summary>
        /// Does nothing when the entity or its troop storage component is missing.
        /// </summary>
        public void RegisterStoredTroop(int mapEntityId, int troopId)
        {
            var storageComponent = Get(mapEntityId)?.GetComponent<ITroopStorageComponent>();
            storageComponent?.AddStoredTroop(troopId);
        }
        
        public void UnregisterStoredTroop(int mapEntityId, int troopId)
        {
            var storageComponent = Get(mapEntityId)?.GetComponent<ITroopStorageComponent>();
            storageComponent?.RemoveStoredTroop(troopId);
        }
        
        /// <summary>
        /// Combines the entity's own garrison with its children's garrisons, skipping empty stacks.
        /// </summary>
        public IEnumerable<TroopReference> GetGarrison(int mapEntityId)
        {
            IMapEntity mapEntity = Get(mapEntityId);
            List<TroopReference> garrison = new List<TroopReference>();

            if (mapEntity.TryGetComponent(out IGarrisonComponent garrisonComponent))
            {
                garrison.AddRange(garrisonComponent.GetCurrentGarrison().Where(g => g.Size > 0));
            }

            foreach (IMapEntity childEntity in GetChildEntities(mapEntityId))
            {
                if (childEntity.TryGetComponent(out IGarrisonComponent childGarrisonComponent))
                {
                    foreach (TroopReference troopReference in childGarrisonComponent.GetCurrentGarrison())
                    {
                        if (troopReference.Size <= 0)
                        {
                            continue;
                        }

                        // Matches by TroopReference equality, so a child stack that equals an
                        // existing entry is added onto it. For example, 5 plus 3 of an equal
                        // reference becomes one stack of 8.
                        int currentIndex = garrison.IndexOf(troopReference);
                        if (currentIndex >= 0)
                        {
                            garrison[currentIndex] = new TroopReference(garrison[currentIndex], garrison[currentIndex].Size + troopReference.Size);
                        }
                        else
                        {
                            garrison.Add(troopReference);
                        }
                    }
                }
            }

            return garrison;
        }
        
        /// <summary>
        /// Totals ballistas from the entity and its children and returns them as at most two stacks
        /// of the owning faction's ballista.
        /// </summary>
        public IEnumerable<TroopReference> GetBallistas(int mapEntityId)
        {
            IMapEntity mapEntity = Get(mapEntityId);
            int totalProvidedBallista = 0;

            if (mapEntity.TryGetComponent(out IGarrisonComponent garrisonComponent))
            {
                totalProvidedBallista += garrisonComponent.GetBallistasProvided();
            }

            foreach (IMapEntity childEntity in GetChildEntities(mapEntityId))
            {
                if (childEntity.TryGetComponent(out IGarrisonComponent childGarrisonComponent))
                {
                    totalProvidedBallista += childGarrisonComponent.GetBallistasProvided();
                }
            }

            if (totalProvidedBallista == 0)
            {
                return Enumerable.Empty<TroopReference>();
            }
            
            int factionIndex = GetOwningFactionId(mapEntity.Id);
            IFactionDefinition factionDefinition = _factionLookup.GetFaction(factionIndex);
            if (factionDefinition == null)
            {
                return Enumerable.Empty<TroopReference>();
            }
            
            // One ballista gives a single stack; larger totals are split ceil and floor, so 5
            // becomes stacks of 3 and 2, and 4 becomes 2 and 2.
            return totalProvidedBallista == 1 
                ? new []{new TroopReference(factionDefinition.BallistaReference, 1)} 
                : new []{new TroopReference(factionDefinition.BallistaReference, Mathf.CeilToInt(totalProvidedBallista / 2.0f)), new TroopReference(factionDefinition.BallistaReference, Mathf.FloorToInt(totalProvidedBallista / 2.0f))};
        }

        /// <summary>
        /// Sums resource and troop income from the entity and all its children, then optionally
        /// scales it down by percentage.
        /// </summary>
        public IncomeDefinition GetTotalIncome(int mapEntityId, float percentage = 1.0f)
        {
            Dictionary<ResourceType, Resource> resources = new Dictionary<ResourceType, Resource>();
            List<TroopIncome> troopIncomes = new List<TroopIncome>();

            var entities = new List<IMapEntity>()
            {
                Get(mapEntityId), 
            };
            entities.AddRange(GetChildEntities(mapEntityId));
            
            // Resources
            foreach (IMapEntity e in entities)
            {
                IIncomeGeneratorComponent incomeComponent = e.GetComponent<IIncomeGeneratorComponent>();
                if (incomeComponent == null)
                {
                    continue;
                }
                
                IncomeDefinition income = incomeComponent.GetCurrentIncome();
    
                // Merge resources.
                foreach (Resource resource in income.Resources)
                {
                    // Add income generator to resource.
                    if (!resources.ContainsKey(resource.Type))
                    {
                        // The first resource of each type is stored through Copy(), and later
                        // amounts of that type are added onto the stored entry.
                        resources.Add(resource.Type, resource.Copy());
                    }
                    else
                    {
                        resources[resource.Type].Amount += resource.Amount;
                    }
                }
                
                troopIncomes.AddRange(income.Troops);
            }

            List<TroopIncome> troops = new List<TroopIncome>();
            // Troops are grouped by faction and then by unit index, so the same unit index in
            // different factions stays separate.
            foreach (var troopDefinitions in troopIncomes.GroupBy(x => x.Reference.FactionIndex))
            {
                var troopReferences = new Dictionary<int, TroopIncome>();
                foreach (TroopIncome troopDefinition in troopDefinitions)
                {
                    var copy = troopDefinition.Copy();
                    if (troopReferences.ContainsKey(troopDefinition.Reference.UnitIndex))
                    {
                        // For example, incomes of 4 and 2 for one unit index become a single entry
                        // of size 6, built on the latest copy.
                        copy.Reference.Size += troopReferences[troopDefinition.Reference.UnitIndex].Reference.Size;
                        troopReferences[troopDefinition.Reference.UnitIndex] = copy;
                    }
                    else
                    {
                        troopReferences.Add(troopDefinition.Reference.UnitIndex, copy);
                    }
                }
                
                troops.AddRange(troopReferences.Values);
            }

            // If we need to apply a modifier, apply it to all resources
            if (percentage < 1f)
            {
                for (int i = 0; i < troops.Count; i++)
                {
                    TroopIncome troopIncome = troops[i];
                    // Each troop is written back into the list after its size is changed.
                    troopIncome.Reference.Size = RoundUp(troopIncome.Reference.Size * percentage);
                    troops[i] = troopIncome;
                }

                foreach (var resource in resources)
                {
                    resource.Value.Amount = RoundUp(resource.Value.Amount * percentage);
                }
            }

            return new IncomeDefinition(resources.Values.ToList(), troops);
        }

        private int RoundUp(float value)
        {
            // This rounds to the nearest whole number with halves going away from zero: 2.5 gives
            // 3, 2.4 gives 2 and -2.5 gives -3.
            return (int)System.Math.Round(value, System.MidpointRounding.AwayFromZero);
        }
        
        /// <summary>
        /// Builds the defender side from stored troops, the defending commander's troops, the
        /// garrison and ballistas, then passes both sides to the threat utility.
        /// </summary>
        public ThreatLevelPayload GetThreatLevel(int commanderId, int mapEntityId)
        {
            var defenderTroops = GetStoredTroops(mapEntityId).ToList<ICommonTroopState>();
            
            ICommanderState defendingCommander = GetDefendingCommander(mapEntityId);
            if (defendingCommander != null)
            {
                // Adds the troops whose ParentId equals the defending commander's id.
                defenderTroops.AddRange(_adventureState.Troops.Where(x => x.ParentId == defendingCommander.Id));
            }

            var garrisonTroops = GetGarrison(mapEntityId).ToList();
            garrisonTroops.AddRange(GetBallistas(mapEntityId));

            // The attacking commander must exist exactly once, because Single throws otherwise.
            ICommanderState attackingCommander = _adventureState.Commanders.Single(x => x.Id == commanderId);
            
            IEnumerable<ITroopState> attackerTroops = _adventureState.Troops.Where(x => x.ParentId == attackingCommander.Id);

            return _threatLevelUtility.GetThreatLevel(attackingCommander, attackerTroops, defendingCommander, defenderTroops,null, garrisonTroops);
        }

        /// <summary>
        /// Returns null for an unknown id, but throws when the entity is not a building or when no
        /// disabled state shares its position.
        /// </summary>
        public IMapEntity GetBuildSiteUnderneath(int entityId)
        {
            IMapEntity entity = Get(entityId);
            
            if (entity == null)
            {
                return null;
            }

            if (!entity.HasComponent<IIsBuildingComponent>())
            {
                throw new InvalidOperationException(
                    $"Cannot get the build site of entity:{(AdventureMapEntities)entity.BlueprintId}. It is not a building!");
            }

            // The build site is found as the first disabled state at the building's exact
            // position.
            IMapEntityState buildSite = AllStates.FirstOrDefault(x => x.Position == entity.Position && !x.IsEnabled);
            if (buildSite == null)
            {
                throw new InvalidOperationException(
                    $"There is no build site under:{(AdventureMapEntities)entity.BlueprintId}!");
            }

            return Get(buildSite.Id);
        }
        
        /// <summary>
        /// Reports at capacity when the entity has no build sites component, or when its
        /// constructions in progress have reached the owning team's per-base limit.
        /// </summary>
        public bool IsConstructingAtMaxCapacity(int entityId)
        {
            IMapEntity mapEntity = Get(entityId);
            // Single requires the owning team to exist exactly once, so an entity with no team
            // (-1) throws here.
            int maxConstructionCount = _adventureState.Teams.Single(t => t.Id == GetOwningTeamId(entityId)).Stats.BuildingConstructionsPerBase.GetValue();

            // For example, with a limit of 2, one construction in progress gives false and two
            // give true.
            return !mapEntity.TryGetComponent(out IHasBuildSitesComponent buildSitesComponent) || !(buildSitesComponent.CurrentConstructionCount < maxConstructionCount);
        }

        /// <summary>
        /// A team can buy a commander if it owns at least one enabled town or settlement.
        /// </summary>
        public bool CanPurchaseCommanderFromAnyMapEntity(int teamId)
        {
            if (GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Town).Any())
            {
                return true;
            }
            if (GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement).Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Conversion takes as many rounds as the entity's level, or 1 without a level component;
        /// entities without build sites give -1.
        /// </summary>
        public int GetTotalRoundsToConvert(int entityId)
        {
            IMapEntity entity = Get(entityId);
            if (entity == null || !entity.HasComponent<IHasBuildSitesComponent>())
            {
                return -1;
            }
            
            return entity.GetComponent<ILevelComponent>()?.Level ?? 1;
        }

        public int GetRoundsLeftUntilConvert(int entityId)
        {
            IClaimableComponent claimComponent = GetClaimableComponent(entityId);
            if (claimComponent == null || claimComponent.Status != MapEntityClaimState.Convert)
            {
                return -1;
            }

             // For example, a status change in round 5 at level 3 gives end round 8; in round 6
             // that leaves 2, and after round 8 it stays at 0.
             int endRound = Mathf.Max(0, claimComponent.RoundWhenStatusChanged + GetTotalRoundsToConvert(entityId));
            return Mathf.Max(0, endRound - _adventureState.RoundData.RoundNumber);
        }

        /// <summary>
        /// The building count is the snapshot taken when razing started; before razing starts, the
        /// current child buildings are counted instead.
        /// </summary>
        public int GetTotalRoundsToRaze(int entityId)
        {
            IMapEntity entity = Get(entityId);
            if (entity == null || !entity.HasComponent<IHasBuildSitesComponent>())
            {
                return -1;
            }

            IClaimableComponent claimComponent = GetClaimableComponent(entityId);
            if (claimComponent == null)
            {
                return -1;
            }

            int buildingCount = claimComponent.AmountOfBuildingsWhenStatusChanged;
            if (claimComponent.Status != MapEntityClaimState.Raze)
            {
                buildingCount = GetChildEntities(entity.Id).Count(x => x.Category == MapEntityCategory.Building);
            }
            // The count plus one is divided by the buildings razed per turn, default 2, and
            // rounded up: 3 buildings give ceil(4/2) = 2 rounds, and 4 give ceil(5/2) = 3.
            return Mathf.CeilToInt((buildingCount + 1f) / _config.GetValue("towns.buildingsRazedPerTurn", 2));
        }

        public int GetRoundsLeftUntilRazed(int entityId)
        {
            IClaimableComponent claimComponent = GetClaimableComponent(entityId);
            if (claimComponent == null || claimComponent.Status != MapEntityClaimState.Raze)
            {
                return -1;
            }

            // Same end-round arithmetic as conversion, based on the total raze time above.
            int endRound = Mathf.Max(0, claimComponent.RoundWhenStatusChanged + GetTotalRoundsToRaze(entityId));
            return Mathf.Max(0, endRound - _adventureState.RoundData.RoundNumber);
        }

        public IReadOnlyDictionary<string, Vector2Int> GetAllTeleportIdentifiersAndLocations()
        {
            if (_teleportLocationsCached == null)
            {
                // Teleport components are listed before teleport nodes, so when both share an
                // identifier, DistinctBy keeps the first entry in the list.
                var locations = GetAllEntitiesWithComponent<ITeleportComponent>().Select(entity => (entity.GetComponent<ITeleportComponent>().Identifier, entity.Position)).ToList();
                locations.AddRange(GetAllEntitiesWithComponent<ITeleportNodeComponent>().Select(entity => (entity.GetComponent<ITeleportNodeComponent>().Identifier, entity.Position)));
                var actualLocations = locations.DistinctBy(x => x.Identifier).ToDictionary(x => x.Identifier, x => x.Position);
                // Wrapped read-only so callers cannot change the shared cached map.
                _teleportLocationsCached = new ReadOnlyDictionary<string, Vector2Int>(actualLocations);
            }

            return _teleportLocationsCached;
        }

        /// <summary>
        /// Matches on exact name and can return several entities.
        /// </summary>
        public IEnumerable<IMapEntity> Get(string name)
        {
            return All.Where(x => x.Name == name);
        }

        public Dictionary<string, Vector2Int> GetAllWaypointIdentifiersAndLocations()
        {
            if (_waypointLocationsCached == null)
            {
                var locations = GetAllEntitiesWithComponent<IWaypointComponent>().Select(entity => (entity.GetComponent<IWaypointComponent>().Identifier, entity.Position)).ToList();
                // DistinctBy keeps the first waypoint for each identifier, so duplicates later in
                // the list are dropped.
                _waypointLocationsCached = locations.DistinctBy(x => x.Identifier).ToDictionary(x => x.Identifier, x => x.Position);
            }

            return _waypointLocationsCached;
        }

        public bool TryGetWaypoint(string identifier, out Vector2Int point)
        {
            point = default;
            // A null identifier returns false without touching the dictionary, which would throw
            // on a null key.
            return identifier != null && GetAllWaypointIdentifiersAndLocations().TryGetValue(identifier, out point);
        }

        /// <summary>
        /// Returns towns whose claim identifier equals the reference identifier; an empty array is
        /// returned when the map has no towns.
        /// </summary>
        public IEnumerable<IMapEntity> GetTownsByReference(TownReference reference)
        {
            IMapEntity[] towns = GetAllWithinCategory(MapEntityCategory.Town).ToArray();
            if (towns.Length == 0)
            {
                return Array.Empty<IMapEntity>();
            }

            // The filter runs lazily, so claim identifiers are read when the caller enumerates the
            // result.
            return towns.Where(x =>
            {
                var claimableComponent = x.GetComponent<IClaimableComponent>();
                return claimableComponent != null && claimableComponent.Identifier == reference.Identifier;
            });
        }

        /// <summary>
        /// Works like GetTownsByReference but searches settlements as well.
        /// </summary>
        public IEnumerable<IMapEntity> GetTownsAndSettlementsByReference(TownOrSettlementReference reference)
        {
            var towns = GetAllWithinCategory(MapEntityCategory.Town).ToList();
            towns.AddRange(GetAllWithinCategory(MapEntityCategory.Settlement));
            
            if (towns.Count == 0)
            {
                return Array.Empty<IMapEntity>();
            }

            return towns.Where(x =>
            {
                var claimableComponent = x.GetComponent<IClaimableComponent>();
                return claimableComponent != null && claimableComponent.Identifier == reference.Identifier;
            });
        }

        /// <summary>
        /// Picks the AI or player restriction component depending on who owns the entity, searching
        /// up the parent chain.
        /// </summary>
        public bool TryGetTownRestrictionsComponent(int entityId, out ITownRestrictions restrictions)
        {
            restrictions = null;
            
            var entity = Get(entityId);
            if (entity == null)
            {
                return false;
            }

            var owningTeamId = GetOwningTeamId(entityId);
            // The owning team id may be -1 for unowned entities and is passed to the team provider
            // as is.
            var team = _teamProvider.Get(owningTeamId);
            if (team.IsAiPlayer())
            {
                restrictions = GetComponentOf<IAITownRestrictionsComponent>(entity);
                return restrictions != null;
            }

            if (team.IsHumanPlayer())
            {
                restrictions = GetComponentOf<IPlayerTownRestrictionsComponent>(entity);
                return restrictions != null;
            }

            // Teams that are neither AI nor human give false, with no restrictions.
            return false;
        }
    }
}
