/*
 * Turns one map cell into a MinimapTile by reading the cell's layers from the current map and
 * collapsing them into a theme, a ground code and an overlay code. Roads take precedence over
 * standalone decorations, which take precedence over ordinary decorations. It also exposes theme
 * textures and custom type colours from the visual manifest.
 */
using Fennelia.Cartography;
using SongsOfConquest.Common.Map;
using SongsOfConquest;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    public class CartographyMinimapProvider : IMinimapGeneratorProvider
    {
        private readonly ICartographyVisualManifest _manifest;
        private readonly IMapProvider _mapProvider;

        public int themeCount => _manifest.AllThemes.Length;
        public int maxThemeCount => _manifest.maxThemeCount;
        public Texture2D GetThemeTexture(int theme) => _manifest.GetTheme(theme).MinimapTexture;
 
        public CartographyMinimapProvider(ICartographyVisualManifest manifest, IMapProvider mapProvider)
        {
            _manifest = manifest;
            _mapProvider = mapProvider;
        }

        public MinimapTile GetTile(int2 p)
        {
            // The map is fetched on every call, so each tile reflects the map as it is now.
            var map = _mapProvider.GetMap();
            var index = map.PointToIndex(p.ToVector2Int());

            var theme = map.Contents.ThemesArray[index];
            var water = map.Contents.WaterArray[index];
            var type = map.Contents.TypesArray[index];
            var road = map.Contents.RoadsArray[index];
            var standaloneDecoration = map.Contents.StandaloneDecorationsArray[index];
            var decoration = map.Contents.DecorationsArray[index];
            var customType = map.Contents.CustomTypesArray[index];

            // Ground code: water value 1 gives 1, any other water gives 0, and dry land gives type
            // + 1; for example, type 2 becomes 3.
            if (water > 0)
                water = water == 1 ? (byte) 1 : (byte) 0;
            else
                water = (byte) (type + 1);

            byte value;

            // Overlay code: road 1 gives 4 and any other road gives 5. Standalone decoration 1
            // gives 2, a blocking one gives 6, and any other gives 0.
            if (road > 0)
                value = road == 1 ? (byte) 4 : (byte) 5;
            else
            {
                value = standaloneDecoration;

                if (value != 0)
                    value = value == 1 ? (byte) 2 : _manifest.GetStandaloneDecorationBrush(value).isBlocking ? (byte) 6 : (byte) 0;
                else 
                {
                    // Decorations 1 to 3 pass through unchanged. Higher ones become 6 when their
                    // travel cost is infinite and 0 otherwise.
                    value = decoration;

                    if (value > 3)
                        value = float.IsInfinity(GetDecorationManifest(theme, value).TravelCost) ? (byte) 6 : (byte) 0;
                }                
            }
            
            return new MinimapTile
            {
                theme = theme,
                type = water,
                decoration = value,
                customType = customType
            };
        }

        public int customTypeCount => _manifest.CustomTypes.Length;
        /// <summary>
        /// Indexes CustomTypes from 0, unlike the 1-based custom type lookups elsewhere.
        /// </summary>
        public Color GetCustomTypeColor(int index) => _manifest.CustomTypes[index].AverageColor;

        private IDecorationVisualManifest GetDecorationManifest(byte theme, byte decoration) => _manifest.GetTheme(theme).GetDecoration(decoration);
    }
}
