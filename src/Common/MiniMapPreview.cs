/*
 * Finds which map entities mark a team's starting location and draws them as team-colored icons on
 * a minimap preview. ExtractStartingLocations reads a hand-made map's entity list, resolves each
 * blueprint, pulls the starting team from the entity's overridable data, and picks an icon type
 * and tile offset; randomly generated maps give an empty list. MiniMapPreviewHandler takes that
 * list, clears its icon pool, and places one pooled icon per shown location, scaling tile
 * coordinates to its parent rect. The handler's pool is built on injection, so Refresh and Hide
 * depend on injection having run first.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.MapEntities;
using Fennelia.Utilities.Extensions;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Common
{
    [Serializable]
    public class MiniMapPreviewStartingLocation
    {
        public MiniMapPreviewIconType IconType;
        public Vector2Int Location;
        public StartingTeamType StartingTeamType;
        
        /// <summary>
        /// Keeps only entities whose starting team is something other than None. Entities whose
        /// blueprint lookup throws, that have neither a town nor a claimable component, or that are
        /// manual spawn points are skipped.
        /// </summary>
        public static List<MiniMapPreviewStartingLocation> ExtractStartingLocations(MapFormat mapFormat, IMapEntityManifestRetriever manifest, 
            IObjectSerializer objectSerializer)
        {
            var locations = new List<MiniMapPreviewStartingLocation>();
            if (!mapFormat.Metadata.IsRandomlyGenerated)
            {
                foreach (var mapEntity in mapFormat.Contents.MapEntities)
                {
                    IMapEntityBlueprint blueprint = null;
                    // A lookup failure is swallowed and leaves blueprint null, which skips this
                    // entity.
                    try
                    {
                        blueprint = manifest.GetAdventureBlueprint((AdventureMapEntities) mapEntity.Id);
                    }
                    catch (Exception)
                    {
                    }
                    

                    if (blueprint != null)
                    {
                        var posOffset = Vector2Int.zero;
                        StartingTeamType? startingTeamType = null;
                        var iconType = MiniMapPreviewIconType.Town;

                        // The town-type component is checked first. PopulateOverridableData fills
                        // its overridable data from this map entity's stored data, and the
                        // starting team is read from there.
                        if (blueprint.TryGetComponentBlueprint<AgnosticTownComponent>(out var agnosticTownComponent))
                        {
                            var agnosticTownComponentOverridableData = agnosticTownComponent.CreateOverridableData() as AgnosticTownComponentOverridableData;
                            mapEntity.PopulateOverridableData(objectSerializer, agnosticTownComponentOverridableData);
                            startingTeamType = agnosticTownComponentOverridableData.StartingTeam.Team;
                            if (blueprint.Category == MapEntityCategory.Town)
                            {
                                // Town icons shift two tiles in x and one in y, so an entity at
                                // (10, 20) is shown at (12, 21).
                                posOffset.x += 2;
                                posOffset.y += 1;
                                iconType = MiniMapPreviewIconType.Town;
                            }
                            else
                            {
                                // Settlements with more than four local blocking points count as
                                // large. The rest, including those without a LocationComponent,
                                // count as small.
                                iconType = blueprint.TryGetComponentBlueprint<LocationComponent>(out var settlementComponent)
                                           && settlementComponent.LocalBlockingPoints.Count > 4 ? MiniMapPreviewIconType.LargeSettlement : MiniMapPreviewIconType.SmallSettlement;
                            }
                        }
                        else if (blueprint.TryGetComponentBlueprint<ClaimableComponent>(out var claimableComponent))
                        {
                            // Claimable entities are read the same way. Towns and settlements get
                            // the same icons as above, and the others become spawn points or misc
                            // icons.
                            var claimableComponentOverridableData = claimableComponent.CreateOverridableData() as ClaimableComponentOverridableData;
                            mapEntity.PopulateOverridableData(objectSerializer, claimableComponentOverridableData);
                            startingTeamType = claimableComponentOverridableData.StartingTeam.Team;
                            if (blueprint.Category == MapEntityCategory.Town || blueprint.Category == MapEntityCategory.Settlement)
                            {
                                if (blueprint.Category == MapEntityCategory.Town)
                                {
                                    posOffset.x += 2;
                                    posOffset.y += 1;
                                    iconType = MiniMapPreviewIconType.Town;
                                }
                                else
                                {
                                    iconType = blueprint.TryGetComponentBlueprint<LocationComponent>(out var settlementComponent)
                                               && settlementComponent.LocalBlockingPoints.Count > 4 ? MiniMapPreviewIconType.LargeSettlement : MiniMapPreviewIconType.SmallSettlement;
                                }
                            }
                            else
                            {
                                // Spawn points read their own overridable data. Null data or a
                                // Manual type drops the entity through continue, even though a
                                // starting team was already read.
                                if (blueprint.TryGetComponentBlueprint<CommanderSpawnpointComponent>(out var spawnpointComponent))
                                {
                                    var sp = spawnpointComponent.CreateOverridableData() as CommanderSpawnpointComponentOverridableData;
                                    mapEntity.PopulateOverridableData(objectSerializer, sp);
                                    if (sp == null || sp.Type == CommanderSpawnPointType.Manual)
                                    {
                                        continue;
                                    }

                                    iconType = MiniMapPreviewIconType.SpawnPoint;
                                }
                                else
                                {
                                    iconType = MiniMapPreviewIconType.Misc;
                                }
                            }
                        
                        }

                        // startingTeamType is still null when neither component was found.
                        if (startingTeamType != null && startingTeamType.Value != StartingTeamType.None)
                        {
                            locations.Add(new MiniMapPreviewStartingLocation()
                            {
                                IconType = iconType,
                                Location = new Vector2Int(mapEntity.X + posOffset.x, mapEntity.Y + posOffset.y),
                                StartingTeamType = startingTeamType.Value
                            });
                        }
                    }
                    
                }
            }

            return locations;
        }
    }

    /// <summary>
    /// Unity component that shows the preview, with icons drawn from a pool parented under
    /// _iconParent.
    /// </summary>
    public class MiniMapPreviewHandler : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _iconParent;
        [SerializeField]
        private UIImage _iconPrefab;
        [SerializeField]
        private Sprite _townSprite;
        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("_settlementSprite")] [SerializeField]
        private Sprite _largeSettlementSprite;
        [SerializeField]
        private Sprite _smallSettlementSprite;
        [SerializeField]
        private Sprite _miscSprite;
        [SerializeField]
        private Sprite _spawnPointSprite;

        [Inject]
        private DiContainer _container;
        private SimpleGameObjectPool<UIImage> _iconPool;
        /// <summary>
        /// Team colors from the latest Refresh, indexed by GetColorForTeam.
        /// </summary>
        private List<int> _colors;

        /// <summary>
        /// Zenject calls this after field injection, so _container is set when the pool is built.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _iconPool = new SimpleGameObjectPool<UIImage>(_iconPrefab, _iconParent, _container);
        }

        /// <summary>
        /// Returns every icon to the pool before deactivating.
        /// </summary>
        public void Hide()
        {
            _iconPool.DespawnAll();
            gameObject.SetActive(false);
        }

        public void Refresh(IEnumerable<MiniMapPreviewStartingLocation> startingLocations, 
            Vector2Int mapSizeInTiles, List<int> colors, bool showMisc)
        {
            // True when the team has a town, large settlement or small settlement among the
            // locations. It walks startingLocations again on each call, once per spawn point.
            bool HasTownOrSettlement(StartingTeamType startingTeamType)
            {
                var hasLocation = false;
                foreach (var startingLocation in startingLocations)
                {
                    if (startingLocation.StartingTeamType == startingTeamType)
                    {
                        if (startingLocation.IconType == MiniMapPreviewIconType.Town
                            || startingLocation.IconType == MiniMapPreviewIconType.LargeSettlement
                            || startingLocation.IconType == MiniMapPreviewIconType.SmallSettlement)
                        {
                            hasLocation = true;
                        }
                        if (hasLocation)
                        {
                            break;
                        }
                    }
                }

                return hasLocation;
            }
            
            _colors = colors;
            
            gameObject.SetActive(true);
            // Clearing first keeps repeated refreshes from stacking icons.
            _iconPool.DespawnAll();


            var width = _iconParent.rect.width;
            var height = _iconParent.rect.height;

            var mapW = mapSizeInTiles.x;
            var mapH = mapSizeInTiles.y;

            foreach (var startingLocation in startingLocations)
            {
                var valid = true;
                
                // hide spawn points if we have dedicated locations
                if (startingLocation.IconType == MiniMapPreviewIconType.SpawnPoint
                    && HasTownOrSettlement(startingLocation.StartingTeamType))
                {
                    valid = false;
                }
    
                // Misc icons are shown only when showMisc is set.
                if ((startingLocation.IconType != MiniMapPreviewIconType.Misc
                    || showMisc)
                    && valid)
                {
                    var icon = _iconPool.Spawn();
                    icon.Sprite = GetSpriteForIconType(startingLocation.IconType);
                    
                    // Tile coordinates become fractions of the map size and then of the parent
                    // rect. For example, tile (12, 21) on a 100 by 100 map in a 200 by 200 rect
                    // lands at (24, 42).
                    var locX = startingLocation.Location.x / (float)mapW;
                    var locY = startingLocation.Location.y / (float)mapH;
                

                    icon.AnchoredPosition = new Vector2(width * locX, height * locY);
                    // The icon prefab must carry a TeamColorController for this lookup.
                    icon.GetComponent<TeamColorController>().Color = GetColorForTeam(startingLocation.StartingTeamType);
                }
    
            }

            
        }
        
        /// <summary>
        /// StartingTeamType values are shifted down by one to index _colors, so a value of 1 picks
        /// _colors[0]. A value of 0, or one beyond the list, yields color 0.
        /// </summary>
        private int GetColorForTeam(StartingTeamType teamType)
        {
            var color = 0;
            
            var index = ((int) teamType) - 1;

            if (index >= 0 && index < _colors.Count)
            {
                color = _colors[index];
            }

            return color;
        }

        /// <summary>
        /// Each enum value has its own sprite field, and a value outside the enum throws.
        /// </summary>
        private Sprite GetSpriteForIconType(MiniMapPreviewIconType type)
        {
            switch (type)
            {
                case MiniMapPreviewIconType.Town:
                    return _townSprite;
                case MiniMapPreviewIconType.SmallSettlement:
                    return _smallSettlementSprite;
                case MiniMapPreviewIconType.LargeSettlement:
                    return _largeSettlementSprite;
                case MiniMapPreviewIconType.SpawnPoint:
                    return _spawnPointSprite;
                case MiniMapPreviewIconType.Misc:
                    return _miscSprite;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// The pool is null if injection never ran.
        /// </summary>
        private void OnDestroy()
        {
            if (_iconPool != null)
            {
                _iconPool.DespawnAll();
            }
        }
    }

    /// <summary>
    /// Kinds of preview icon, each mapped to one sprite in GetSpriteForIconType.
    /// </summary>
    public enum MiniMapPreviewIconType
    {
        Town,
        LargeSettlement,
        SmallSettlement,
        SpawnPoint,
        Misc
    }
}
