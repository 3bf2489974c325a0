/*
 * Keeps a per-point cache of terrain travel cost for a map and mirrors it into a pathfinder cache
 * array of elevation, cost and an end-of-move flag. Reset, which Zenject's Initialize also
 * triggers, rebuilds every point from the map layers and the cartography manifest.
 * SetPointsAsDirty recomputes selected points and records them, so a cache manager can read them
 * with GetDirtyPoints, pass them to the pathfinder caches, then call ClearDirtyPoints. Subclasses
 * supply the map and whether it is a battle map, which decides whether roads lower the cost.
 */
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Utilities.Collections;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    public abstract class AbstractStaticMapCache : MapPositionCache, IStaticMapCache, IInitializable
    {
        private ICartographyManifest _manifest;
        /// <summary>
        /// Starts as a 1x1 cache, so the first Reset has an instance to dispose before it makes one
        /// at the real map size.
        /// </summary>
        private PathfinderCache _pathfinderCache = new PathfinderCache( 1, 1 );
        private ICartographyConverter _converter;
        private IMapPositionCacheItem<MapGroundType> _groundTypeCache;

        private bool _isDirty;
        /// <summary>
        /// Holds the points recomputed since the last ClearDirtyPoints. It is sized in the
        /// constructor and resized on each Reset.
        /// </summary>
        private GridSet _dirtyPoints;

        protected abstract MapFormat Map { get; }
        protected abstract bool IsBattle { get; }

        /// <summary>
        /// Returns Water when the ground type cache has not been created yet, that is before the
        /// first Reset.
        /// </summary>
        public MapGroundType GetGroundType( Vector2Int point )
        {
            return _groundTypeCache?.GetValue( point ) ?? MapGroundType.Water;
        }

        public PathfinderCache PathfinderCache => _pathfinderCache;

        public bool IsDirty => _isDirty;

        /// <summary>
        /// The map size passed here sizes the base cache and the dirty set. Reset later takes the
        /// size from the map's metadata instead.
        /// </summary>
        [Inject]
        public AbstractStaticMapCache( ICartographyManifest manifest, Vector2Int mapSize, ICartographyConverter converter )
            : base( mapSize.x, mapSize.y )
        {
            _manifest = manifest;
            _converter = converter;
            _dirtyPoints = new GridSet( mapSize );
        }

        public void Initialize()
        {
            Reset();
        }

        /// <summary>
        /// The steps run in this order so that the new arrays exist at the current map size before
        /// UpdatePoint writes into them point by point.
        /// </summary>
        public void Reset()
        {
            _pathfinderCache.Dispose();

            var map = Map;
            var mapSize = map.Metadata.Size;

            _groundTypeCache = new MapPositionCacheItem<MapGroundType>( mapSize.x, mapSize.y );

            _pathfinderCache = new PathfinderCache( mapSize.x, mapSize.y );
            // Resizes the existing dirty set by reference rather than replacing it.
            GridSet.SetSize( ref _dirtyPoints, mapSize );

            SetMapSize( mapSize );
            Clear();

            for ( var y = 0; y < mapSize.y; y++ )
            {
                for ( var x = 0; x < mapSize.x; x++ )
                {
                    var point = new Vector2Int( x, y );
                    UpdatePoint( map, point );
                }
            }

            // A full rebuild is not reported as dirty, so managers do not replay every point after
            // a reset.
            ClearDirtyPoints();
        }

        public void GetDirtyPoints( List<Vector2Int> outPoints )
        {
            _dirtyPoints.FillList( outPoints );
        }

        /// <summary>
        /// Each point is recomputed at once and then recorded. _isDirty is set even when points is
        /// empty, and it stays set until ClearDirtyPoints.
        /// </summary>
        public void SetPointsAsDirty( IEnumerable<Vector2Int> points )
        {
            // Can stop during the initializing process
            if ( _pathfinderCache.Array.Length == 0 )
            {
                return;
            }

            var map = Map;

            foreach ( var point in points )
            {
                UpdatePoint( map, point );
                _dirtyPoints.Add( point );
            }

            _isDirty = true;
        }

        public void ClearDirtyPoints()
        {
            _dirtyPoints.Clear();
            _isDirty = false;
        }

        /// <summary>
        /// Any layer array that is null or too short for the index counts as 0 for this point. A
        /// value of 0 means the layer is empty.
        /// </summary>
        private void UpdatePoint( MapFormat map, Vector2Int point )
        {
            var index = map.PointToIndex( point );

            var themesArray = map.Contents.ThemesArray;
            var themeType = themesArray is not null && themesArray.Length > index ? themesArray[index] : 0;

            var typesArray = map.Contents.TypesArray;
            var type = typesArray is not null && typesArray.Length > index ? typesArray[index] : 0;

            var customTypesArray = map.Contents.CustomTypesArray;
            var customType = customTypesArray is not null && customTypesArray.Length > index ? customTypesArray[index] : 0;

            var decorationArray = map.Contents.DecorationsArray;
            var decorationType = decorationArray is not null && decorationArray.Length > index ? decorationArray[index] : 0;

            var effectsArray = map.Contents.EffectsArray;
            var effectType = effectsArray is not null && effectsArray.Length > index ? effectsArray[index] : 0;

            var standaloneDecorationsArray = map.Contents.StandaloneDecorationsArray;
            var standaloneDecorationType = standaloneDecorationsArray is not null && standaloneDecorationsArray.Length > index ? standaloneDecorationsArray[index] : 0;

            var roadsArray = map.Contents.RoadsArray;
            var roadType = roadsArray is not null && roadsArray.Length > index ? roadsArray[index] : 0;

            var waterArray = map.Contents.WaterArray;
            var waterType = waterArray is not null && waterArray.Length > index ? waterArray[index] : 0;

            var elevation = map.Contents.GetElevation( index );

            var roadCostMultiplier = 1f;

            // The road discount applies only outside battle. Road 0 keeps the full cost, road 1
            // takes 75 percent, and any other value takes 50 percent.
            if (!IsBattle)
            {
                roadCostMultiplier = roadType switch
                {
                    0 => 1f,
                    1 => 0.75f,
                    _ => 0.5f,
                };
            }

            var typeTravelCost = _manifest.GetTypeTravelCost( themeType, type );

            // A custom type above 0 replaces the theme and type cost. The road multiplier is still
            // applied to it afterwards.
            if (customType > 0)
            {
                typeTravelCost = _manifest.GetCustomTypeTravelCost( customType );
            }

            // Only the terrain cost is discounted. Decoration, effect and water costs are added
            // unscaled.
            typeTravelCost *= roadCostMultiplier;

            var decorationTravelCost = decorationType == 0
                ? 0f
                : _manifest.GetDecorationTravelCost( themeType, decorationType );

            var effectTravelCost = effectType == 0
                ? 0f
                : _manifest.GetEffectTravelCost( effectType );

            var standaloneDecorationTravelCost = standaloneDecorationType == 0
                ? 0f
                : _manifest.GetStandaloneDecorationTravelCost( standaloneDecorationType );

            var waterTravelCost = waterType > 0 ? float.PositiveInfinity : 0;
            // A standalone decoration replaces both the decoration cost and the water cost. A
            // water point with a standalone decoration is therefore not made infinite by the
            // water.
            var decTravelCost = standaloneDecorationType > 0 ? standaloneDecorationTravelCost : decorationTravelCost + waterTravelCost;


            // Example: terrain cost 2 on road 1 gives 1.5. Adding an effect cost of 0.5 with no
            // decoration or water gives 2.0. A point outside the map is always infinite.
            var finalTravelCost = typeTravelCost
                                  + decTravelCost
                                  + effectTravelCost
                                  + (_converter.IsWithinMap(point.ToInt2()) ? 0 : float.PositiveInfinity);

            TravelCost.SetValue( point, finalTravelCost );

            // The point can be a place to end a move only when its cost is finite. Any infinite
            // term, such as water or being off the map, blocks it.
            _pathfinderCache.Array[index] = new CachePoint
            {
                elevation = elevation,
                travelCost = finalTravelCost,
                canEndMoveAt = !float.IsPositiveInfinity( finalTravelCost ),
            };
        }

        public void Dispose()
        {
            _pathfinderCache.Dispose();
        }
    }
}
