/*
 * Converts map elevation into world height: each elevation step is a quarter world unit, and
 * decorations sit MaxLayerSize higher, so elevation 2 gives 0.5 for the tile and 0.525 for
 * decorations.
 */
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tilemap
{
    public static class TilemapGenerator
    {
        public static float MaxLayerSize = 0.025f;

        public static float GetWorldTileHeight(IMap tilemap, int tileHeight) => ((float) tileHeight)/4;
        public static float GetWorldDecorationHeight(IMap tilemap, int tileHeight) => MaxLayerSize + GetWorldTileHeight(tilemap, tileHeight);
        public static float GetWorldDecorationHeight(IMap tilemap, Vector2Int position) => GetWorldDecorationHeight(tilemap, (int) tilemap.GetElevation(position));
    }
}
