using System;
using Fennelia.Cartography;
using Fennelia.Grid;
using Fennelia.MapGenerator;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;

namespace SongsOfConquest.Adventure.Map.Utils
{
    // Used to evaluate objects being placed on the map to check that
    // they wont be blocked, placed in the environment or be standing on impassible terrain
    public class FreedomChecker : IDisposable
    {
        private readonly ICartographyManifest _manifest;
        private readonly Translator _translator;
        private readonly MapFormat _map;
        private bool[] _blockedTiles;
        private bool[] _softBlockedTiles;

        public FreedomChecker(ICartographyManifest manifest, Translator translator, MapFormat map)
        {
            _manifest = manifest;
            _translator = translator;
            _map = map;
            // Both arrays hold one flag per tile, indexed by the translator's point-to-index
            // mapping, so they must match its size.
            _blockedTiles = new bool[_translator.size.x * _translator.size.y];
            _softBlockedTiles = new bool[_translator.size.x * _translator.size.y];

            for (var i = 0; i < _blockedTiles.Length; i++)
                _blockedTiles[i] = false;
        }

        /// <summary>
        /// Blocks a single tile, this prevents other objects in the generation pass from being placed on the tile.
        /// If the tile isnt part of the map you will get garbage, make sure you dont try to block an invalid index.
        /// </summary>
        public void Block(int index)
            => _blockedTiles[index] = true;

        /// <summary>
        /// Blocks a single tile, this prevents other objects in the generation pass from being placed on the tile.
        /// If the tile isnt part of the map you will get garbage, make sure you dont try to block an invalid point.
        /// </summary>
        public void Block(int2 point)
            => Block(_translator.PointToIndex(point.x, point.y));

        /// <summary>
        /// Blocks an area of tiles with a size, this prevents other objects in the generation pass from being placed within the block.
        /// If the tiles arent part of the map you will get garbage, make sure you dont try to block invalid parts of the map.
        /// </summary>
        public void Block(int2 point, int2 size)
        {
            // Covers the rectangle from point up to point + size - 1 on each axis; a size of zero
            // or less blocks nothing.
            for (int x = 0; x < size.x; x++)
                for (int y = 0; y < size.y; y++)
                    Block(point + new int2(x, y));
        }

        /// <summary>
        /// Soft blocks a single tile, soft blocked tiles are treated as blocked when certain search types are used.
        /// If the tile isnt part of the map you will get garbage, make sure you dont try to block an invalid index.
        /// </summary>
        public void SoftBlock(int index)
            => _softBlockedTiles[index] = true;

        /// <summary>
        /// Soft blocks a single tile, soft blocked tiles are treated as blocked when certain search types are used.
        /// If the tile isnt part of the map you will get garbage, make sure you dont try to block an invalid point.
        /// </summary>
        public void SoftBlock(int2 point)
            => SoftBlock(_translator.PointToIndex(point.x, point.y));

        /// <summary>
        /// Returns true if the chosen tile has no blocking / hard environment of any kind.
        /// Standing on impassible terrain will still return a valid result.
        /// If the index isnt part of the map you will get garbage, make sure you dont try to check an invalid index.
        /// </summary>
        public bool IsFree(int index, bool includeSoftBlock = false)
        {
            var themeId = _map.Contents.ThemesArray[index];
            var decorationId = _map.Contents.DecorationsArray[index];
            var standaloneDecorationId = _map.Contents.StandaloneDecorationsArray[index];
            var effectId = _map.Contents.EffectsArray[index];
            var water = _map.Contents.WaterArray[index];
            var road = _map.Contents.RoadsArray[index];

            // A decoration, standalone decoration or effect only blocks when its travel cost is
            // above zero; an id of 0 means none is present.
            if (decorationId > 0 && _manifest.GetDecorationTravelCost(themeId, decorationId) > 0f) return false;
            if (standaloneDecorationId > 0 && _manifest.GetStandaloneDecorationTravelCost(standaloneDecorationId) > 0f) return false;
            if (effectId > 0 && _manifest.GetEffectTravelCost(effectId) > 0f) return false;
            if (water != 0) return false;
            // Roads count as not free here, unlike in IsFreeToStandOn, so items are kept off
            // roads.
            if (road != 0) return false;

            // Soft blocks are only considered when asked for; a hard block always makes the tile
            // not free.
            return includeSoftBlock == false ?  _blockedTiles[index] == false : _blockedTiles[index] == false && _softBlockedTiles[index] == false;
        }

        /// <summary>
        /// Evaluates a tile and checks to see if the terrain prevents other items from being places on it.
        /// This will catch water and any impassible decorations (such as a brick wall)
        /// </summary>
        public bool IsWalkableEnvironment(int index, bool excludeDecorations)
        {
            var isWater = _map.Contents.WaterArray[index] != 0;
            var standaloneDecorationId = _map.Contents.StandaloneDecorationsArray[index];

            if (isWater) return false;

            // Effects, roads and object blocks are not checked here, only the terrain itself.
            if (excludeDecorations == false)
            {
                var decorationId = _map.Contents.DecorationsArray[index];
                var themeId = _map.Contents.ThemesArray[index];

                if (decorationId > 0 && _manifest.GetDecorationTravelCost(themeId, decorationId) > 0f) return false;
            }

            if (standaloneDecorationId > 0 && _manifest.GetStandaloneDecorationTravelCost(standaloneDecorationId) > 0f)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true if the chosen tile has no blocking / hard environment of any kind.
        /// Standing on impassible terrain will still return a valid result.
        /// If the point isnt part of the map you will get garbage, make sure you dont try to check an invalid point.
        /// </summary>
        public bool IsFree(int2 point, bool includeSoftBlock = false)
            => IsFree(_translator.PointToIndex(point.x, point.y), includeSoftBlock);

        /// <summary>
        /// Evaluates a tile and checks to see if the terrain prevents other items from being places on it.
        /// This will catch water and any impassible decorations (such as a brick wall)
        /// </summary>
        public bool IsWalkableEnvironment(int2 point, bool excludeDecorations)
            => IsWalkableEnvironment(_translator.PointToIndex(point.x, point.y), excludeDecorations);

        /// <summary>
        /// Returns true if the chosen tile has no blocking environment of any kind.
        /// Standing on terrain that normally prevents passage will return a false result.
        /// </summary>
        public bool IsFreeToStandOn(int index)
        {
            var themeId = _map.Contents.ThemesArray[index];
            var decorationId = _map.Contents.DecorationsArray[index];
            var standaloneDecorationId = _map.Contents.StandaloneDecorationsArray[index];
            var effectId = _map.Contents.EffectsArray[index];
            var water = _map.Contents.WaterArray[index];

            if (decorationId > 0 && _manifest.GetDecorationTravelCost(themeId, decorationId) > 0f) return false;
            if (standaloneDecorationId > 0 && _manifest.GetStandaloneDecorationTravelCost(standaloneDecorationId) > 0f) return false;
            if (effectId > 0 && _manifest.GetEffectTravelCost(effectId) > 0f) return false;
            if (water != 0) return false;

            // Soft blocks and roads are ignored here, so a tile can be free to stand on but not
            // free for placement.
            return _blockedTiles[index] == false;
        }

        /// <summary>
        /// Returns true if the chosen tile has no blocking environment of any kind.
        /// Standing on terrain that normally prevents passage will return a false result.
        /// </summary>
        public bool IsFreeToStandOn(int2 point)
            => IsFreeToStandOn(_translator.PointToIndex(point.x, point.y));

        /// <summary>
        /// Returns true if the chosen tile is blocked by objects that were previously placed on it
        /// </summary>
        public bool IsBlockedByObject(int2 point)
            => IsBlockedByObject(_translator.PointToIndex(point.x, point.y));

        /// <summary>
        /// Returns true if the chosen tile is blocked by objects that were previously placed on it
        /// </summary>
        public bool IsBlockedByObject(int index)
            => _blockedTiles[index];

        /// <summary>
        /// Returns true if a tile has been soft blocked.
        /// </summary>
        public bool IsSoftBlocked(int2 point)
            => IsSoftBlocked(_translator.PointToIndex(point.x, point.y));

        /// <summary>
        /// Returns true if a tile has been soft blocked.
        /// </summary>
        public bool IsSoftBlocked(int index)
            => _softBlockedTiles[index];

        /// <summary>
        /// Only the hard block array is released; any later call that reads it will throw.
        /// </summary>
        public void Dispose() 
            => _blockedTiles = null;
    }
}
