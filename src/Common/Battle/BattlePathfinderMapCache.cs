/*
 * Keeps a per-cell grid of battle map data that the pathfinders read. Initialize builds every node
 * and its neighbour indices once and subscribes to battle events. At battle start, elevation and
 * blocked flags are filled in. Any command marks the cache dirty, and Update(teamId) then rebuilds
 * troop occupancy, map entity classifications and enemy zones of control for that team. Searchers
 * call Update before reading nodes through GetMapNode, and Dispose removes the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Grid;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Bacterias;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Debug = System.Diagnostics.Debug;

namespace SongsOfConquest.Common.Battle
{
    /// <summary>
    /// One grid cell. Index is y * Width + x, Valid is false for the unused last column of odd
    /// rows, and Neighbours holds the indices of up to six in-map neighbours.
    /// </summary>
    public class MapNode
    {
        public readonly int Index;
        public readonly Vector2Int Position;
        public readonly bool Valid;
        public readonly int[] Neighbours;

        /// <summary>
        /// Troop and entity data are cleared and refilled on each rebuilding Update. Elevation and
        /// Blocked are set only at battle start.
        /// </summary>
        public TroopData TroopData = new();
        public MapEntityData MapEntityData = new();

        public int Elevation;
        public bool Blocked;
        
        public MapNode(int index, Vector2Int position, bool valid, int[] neighbours)
        {
            Index = index;
            Position = position;
            Valid = valid;
            Neighbours = neighbours;
        }
        /// <summary>
        /// A cell counts as occupied when a living troop stands on it or it holds an attackable
        /// entity or enemy gate.
        /// </summary>
        public bool IsOccupied() => TroopData.IsOccupied || MapEntityData.IsAttackable;

        public bool Equals(MapNode other)
        {
            return this.Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            return obj is MapNode other && Equals(other);
        }

        public override int GetHashCode()
        {
            return this.Index;
        }
    }

    /// <summary>
    /// Classification flags for the entities on one cell. MapEntityTypes is parallel to MapEntities
    /// because Update adds to both together, and each flag is a linear scan over the types.
    /// </summary>
    public class MapEntityData
    {
        public bool IsAttackable
        {
            get
            {
                for (int i = 0; i < MapEntityTypes.Count; i++)
                {
                    // Enemy gates count as attackable, so they also make a cell occupied.
                    if (MapEntityTypes[i] == MapEntityType.Attackable || MapEntityTypes[i] == MapEntityType.EnemyGate)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }
        
        public bool IsDangerous
        {
            get
            {
                for (int i = 0; i < MapEntityTypes.Count; i++)
                {
                    if (MapEntityTypes[i] == MapEntityType.Dangerous)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }
        
        public bool IsFriendlyGate
        {
            get
            {
                for (int i = 0; i < MapEntityTypes.Count; i++)
                {
                    if (MapEntityTypes[i] == MapEntityType.FriendlyGate)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }
        
        public bool IsEnemyGate
        {
            get
            {
                for (int i = 0; i < MapEntityTypes.Count; i++)
                {
                    if (MapEntityTypes[i] == MapEntityType.EnemyGate)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }

        public List<IMapEntity> MapEntities = new();
        public List<MapEntityType> MapEntityTypes = new();
    }

    /// <summary>
    /// Troop is the living troop on the cell, or null. ZoneOfControlTroops lists the enemy melee
    /// troops next to this cell that can make attacks of opportunity.
    /// </summary>
    public class TroopData
    {
        public bool IsOccupied => Troop != null;
        public bool IsInZoneOfControl => ZoneOfControlTroops.Count > 0;
        
        public IBattleTroopState Troop;
        public List<IBattleTroopState> ZoneOfControlTroops = new();
    }

    public class BattlePathfinderMapCacheHandler : IInitializable
    {
        [Inject]
        private ICommonBattleFacade _battleFacade;
        [Inject]
        private ICacheManager _cacheManager;
        [Inject]
        private IBacteriaLookup _bacteriaLookup;
        [Inject]
        private BattlePathfinderMapCache _mapCache;
        
        /// <summary>
        /// Runs the cache setup once Zenject has injected the facade, cache manager and lookup,
        /// passing them on explicitly.
        /// </summary>
        public void Initialize()
        {
            _mapCache.Initialize(_battleFacade, _cacheManager, _bacteriaLookup);
        }
    }
    
    public class BattlePathfinderMapCache : IDisposable
    {
        /// <summary>
        /// Set this to run initialization code after the under-the-hood caching is done
        /// </summary>
        public Action OnInitialized { get; set; }

        private ICommonBattleFacade _battleFacade;
        private ICacheManager _cacheManager;
        private IBacteriaLookup _bacteriaLookup;
        
        private MapNode[] _mapNodes;
        
        private readonly int Width = Constants.Battle.DEFAULT_MAP_SIZE.x;
        private readonly int Height = Constants.Battle.DEFAULT_MAP_SIZE.y;
        
        /// <summary>
        /// Starting dirty with team -1 guarantees that the first Update rebuilds whatever team is
        /// asked for.
        /// </summary>
        private bool _isDirty = true;
        private int _currentTeamId = -1;

        public void Initialize(ICommonBattleFacade battleFacade, ICacheManager cacheManager, IBacteriaLookup bacteriaLookup)
        {
            _battleFacade = battleFacade;
            _cacheManager = cacheManager;
            _bacteriaLookup = bacteriaLookup;
            
            // This flat translator is used only to find neighbour positions while the nodes are
            // built.
            Translator translator = new() { type = TranslatorType.Flat, size = new int2(Width, Height) };
            
            _mapNodes = new MapNode[Width * Height];
            for (int y = 0; y < Height; ++y)
            {
                // Odd rows hold one fewer usable cell. With Width 10, for example, x 0–9 are valid
                // on even rows and x 0–8 on odd rows, yet nodes exist for every x so that index
                // arithmetic stays dense.
                int xCount = (y % 2 == 0) ? Width : Width - 1;
                
                for (int x = 0; x < Width; ++x)
                {
                    Vector2Int position = new Vector2Int(x, y);
                    int index = IndexOf(position);
                    bool valid = x < xCount;

                    // Neighbours are computed for invalid cells too, so every node has a usable
                    // list.
                    Vector2Int[] neighbouringPositions = CalculateNeighbouringPoints(translator, position);
                    
                    int[] neighbours = new int[neighbouringPositions.Length];
                    for (int i = 0; i < neighbouringPositions.Length; i++)
                    {
                        neighbours[i] = IndexOf(neighbouringPositions[i]);
                    }
                    
                    _mapNodes[index] = new MapNode(index, position, valid, neighbours);
                }
            }
            
            _battleFacade.Commands.OnBeginBattle += HandleBeginBattle;
            _battleFacade.Commands.OnAnyCommand += HandleAnyCommand;
            
            // Invoked last, so callbacks see a fully built grid with its event handlers already
            // attached.
            OnInitialized.SafeInvoke();
        }

        private void HandleBeginBattle()
        {
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    Vector2Int position = new Vector2Int(x, y);
                    int index = IndexOf(position);
                    MapNode mapNode = _mapNodes[index];

                    // Invalid cells keep Elevation 0 and Blocked false.
                    if (mapNode.Valid)
                    {
                        mapNode.Elevation = _cacheManager.GetElevation(position);
                        // A cell is blocked when its elevation is negative or the attacking team's
                        // static travel cost there is infinite. The attacking team's cache is used
                        // for every search, whichever team runs it.
                        mapNode.Blocked = mapNode.Elevation < 0 || float.IsInfinity(_cacheManager.GetStaticCache(_battleFacade.Teams.AttackingTeam.Id).TravelCost.GetValue(position));
                    }
                }
            }
        }

        private void HandleAnyCommand()
        {
            // Any command may move troops or change entities, so the next Update must rebuild even
            // for the same team.
            _isDirty = true;
        }
        
        public void Update(int teamId)
        {
            // Skips the rebuild only when the team is unchanged and no command has arrived since
            // the last one. A team change must rebuild because gate ownership and zones of control
            // depend on the team.
            if (teamId == _currentTeamId && !_isDirty)
            {
                return;
            }
            
            _currentTeamId = teamId;
            
            // The lists only grow during the fill below, so everything is reset first.
            foreach (MapNode mapNode in _mapNodes)
            {
                mapNode.MapEntityData.MapEntities.Clear();
                mapNode.MapEntityData.MapEntityTypes.Clear();
                
                mapNode.TroopData.Troop = null;
                mapNode.TroopData.ZoneOfControlTroops.Clear();
            }
            
            foreach (IMapEntity mapEntity in _battleFacade.MapEntities.All)
            {
                MapEntityType mapEntityType = GetMapEntityType(mapEntity);
                
                // Entities classified Invalid are not stored, so they never affect pathing.
                if (mapEntityType == MapEntityType.Invalid)
                {
                    continue;
                }
                
                // Several entities may share a cell, and each one is kept along with its type.
                int index = IndexOf(mapEntity.Position);
                MapNode mapNode = _mapNodes[index];
                mapNode.MapEntityData.MapEntities.Add(mapEntity);
                mapNode.MapEntityData.MapEntityTypes.Add(mapEntityType);
            }
            
            foreach (IBattleTroopState troop in _battleFacade.Troops.All)
            {
                // Dead troops are left out, so their cells stay free.
                if (!troop.GetIsAlive())
                {
                    continue;
                }
                
                int index = IndexOf(troop.Position);
                MapNode mapNode = _mapNodes[index];
                // Only one troop is recorded per cell; a later troop at the same position
                // overwrites an earlier one.
                mapNode.TroopData.Troop = troop;
                
                // Only troops outside the updated team that are melee and can perform attacks of
                // opportunity project a zone of control. For example, an enemy melee troop on an
                // interior cell adds itself to all six neighbouring cells' lists.
                if (troop.TeamId != _currentTeamId && troop.GetIsMelee() && troop.CanPerformAttacksOfOpportunity)
                {
                    // add zone of control
                    foreach (int neighbourIndex in mapNode.Neighbours)
                    {
                        _mapNodes[neighbourIndex].TroopData.ZoneOfControlTroops.Add(troop);
                    }
                }
            }

            _isDirty = false;
        }

        private int IndexOf(Vector2Int position)
        {
            // For example, with Width 10 the position (3, 2) maps to 23. There is no bounds check.
            return position.y * Width + position.x;
        }

        /// <summary>
        /// The rules are tried in order and the first match wins, so an entity that is both a gate
        /// and has health is classified as a gate.
        /// </summary>
        private MapEntityType GetMapEntityType(IMapEntity mapEntity)
        {
            MapEntityCategory category = mapEntity.Category;
            
            // Utility and AI entities never affect pathing.
            if (category == MapEntityCategory.Utility || category == MapEntityCategory.AI)
            {
                return MapEntityType.Invalid;
            }

            if (!mapEntity.IsEnabled || !mapEntity.IsVisibleInGame)
            {
                return MapEntityType.Invalid;
            }

            // A gate is an entity with location and battle-claimable components whose status is
            // BlocksNotPartners. It counts as an enemy gate when its claimed team differs from the
            // team of the current Update.
            if (mapEntity.TryGetComponent(out ILocationComponent locationComponent) &&
                mapEntity.TryGetComponent(out IBattleClaimableComponent claimableComponent) &&
                locationComponent.GetStatus() == LocationComponentStatus.BlocksNotPartners)
            {
                if (_currentTeamId != claimableComponent.ClaimedTeamId)
                {
                    return MapEntityType.EnemyGate;
                }
                
                return MapEntityType.FriendlyGate;
            }
            
            // An entity is attackable only when it has both a health component and a
            // battle-attackable component.
            if (mapEntity.HasComponent<IHealthComponent>() &&
                mapEntity.HasComponent<IBattleAttackableComponent>())
            {
                return MapEntityType.Attackable;
            }
            
            // An entity is dangerous when any of its aura bacterias adds a bacteria whose effect
            // is Damage or KillAmount.
            if (mapEntity.Bacterias.Select(bacRef => _bacteriaLookup.GetInformation(bacRef.BacteriaType))
                    .Where(bacInfo => bacInfo.CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.Aura)
                    .Select(bacInfo => _bacteriaLookup.GetInformation(bacInfo.AuraSettings.BacteriaToAdd.BacteriaType))
                    .Any(bacToAddInfo => bacToAddInfo.CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.Damage || bacToAddInfo.CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.KillAmount))
            {
                return MapEntityType.Dangerous;
            }
            
            return MapEntityType.Invalid;
        }
        
        private Vector2Int[] CalculateNeighbouringPoints(Translator translator, Vector2Int position)
        {
            List<Vector2Int> points = new List<Vector2Int>(6);
            
            // Six hex directions are tried; positions outside the map are dropped, so edge cells
            // have fewer neighbours.
            for (int dir = 0; dir < 6; ++dir)
            {
                int2 neighbourPosition = translator.GetDiagonalNeighbor(position.ToInt2(), dir);
                    
                if (translator.IsWithinMap(neighbourPosition))
                {
                    points.Add(neighbourPosition.ToVector2Int());
                }
            }
            
            return points.ToArray();
        }

        public MapNode GetMapNode(int index)
        {
            // The index is not bounds-checked, and the data is current only after Update has run
            // for the team in question.
            return _mapNodes[index];
        }

        public void Dispose()
        {
            _battleFacade.Commands.OnBeginBattle -= HandleBeginBattle;
            _battleFacade.Commands.OnAnyCommand -= HandleAnyCommand;
        }
    }
}
