/*
 * Builds the texture arrays for terrain, water and roads by packing each theme's textures into
 * fixed slot layouts. Each builder takes the size, format and sampling settings from the first
 * texture and allocates a Texture2DArray with a mip chain in sRGB space. It then copies every mip
 * level of each source into its slice and applies the result. CopyTexture requires every source to
 * exist and to match the array's width and height, and throws otherwise, so one bad asset aborts
 * the whole build.
 */
using System;
using System.Linq;
using SongsOfConquest;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    public static class CartographyVisualManifestExtensions
    {
        public static Texture2DArray CreateWaterTextureArray(this ICartographyVisualManifest manifest)
        {
            var waters = manifest.AllThemes.Select(x => x.Water).ToArray();

            if (waters.Length == 0)
                throw new InvalidOperationException("No water found");

            var tex = waters[0].ShallowSurfaceTexture;
            // Two slices per theme, shallow at 2i and deep at 2i + 1; with 3 themes the array has
            // 6 slices.
            var textureArray = new Texture2DArray(tex.width, tex.height, waters.Length * 2, tex.format, true, false)
            {
                name = "WaterTextureArray", 
                anisoLevel = tex.anisoLevel,
                filterMode = tex.filterMode,
                wrapMode = tex.wrapMode
            };
            
            for (var i = 0; i < waters.Length; i++)
            {
                var water = waters[i];
                var index = i * 2;
                CopyTexture(i, "shallow", water.ShallowSurfaceTexture, textureArray, index);
                CopyTexture(i, "deep",    water.DeepSurfaceTexture,    textureArray, index + 1);
            }

            textureArray.Apply();
            return textureArray;
        }

        public static Texture2DArray CreateTerrainTextureArray(this ICartographyVisualManifest manifest)
        {
            var types = manifest.AllThemes.SelectMany(x => x.AllTypes).ToArray();

            if (types.Length == 0)
                throw new InvalidOperationException("No types found");

            var customTypes = manifest.CustomTypes;
            
            var tex = types[0].Textures.main;
            // Slices are reserved for maxThemeCount themes of 6 types with 4 textures each; for
            // example, 10 themes give 240 slices. Custom types follow after that block.
            var themeCount = manifest.maxThemeCount * 6 * 4;
            var customTypeCount = customTypes.Length * 4;

            var textureArray = new Texture2DArray(tex.width, tex.height, themeCount + customTypeCount, tex.format, true, false)
            {
                name = "TerrainTextureArray", 
                anisoLevel = tex.anisoLevel,
                filterMode = tex.filterMode,
                wrapMode = tex.wrapMode
            };
            
            // Types are packed contiguously across themes in AllTypes order, with four slices
            // each: main, main effect, cliff and cliff effect.
            for (var i = 0; i < types.Length; i++)
            {
                var type = types[i];
                var index = i * 4;
                // The first argument only labels the error message.
                CopyTexture(i / 5, "main",        type.Textures.main,        textureArray, index);
                CopyTexture(i / 5, "main-effect", type.Textures.mainEffect,  textureArray, index + 1);
                CopyTexture(i / 5, "cliff",       type.Textures.cliff,       textureArray, index + 2);
                CopyTexture(i / 5, "cliff-effect",type.Textures.cliffEffect, textureArray, index + 3);
            }
            
            for (var i = 0; i < customTypes.Length; i++)
            {
                var type = customTypes[i];
                // Custom types start right after the reserved theme block; for example, with 240
                // reserved slices, the second custom type (i = 1) occupies slices 244 to 247.
                var index = themeCount + i * 4;
                CopyTexture(-1, "main",        type.Textures.main,        textureArray, index);
                CopyTexture(-1, "main-effect", type.Textures.mainEffect,  textureArray, index + 1);
                CopyTexture(-1, "cliff",       type.Textures.cliff,       textureArray, index + 2);
                CopyTexture(-1, "cliff-effect",type.Textures.cliffEffect, textureArray, index + 3);
            }

            textureArray.Apply();
            return textureArray;
        }

        public static Texture2DArray CreateRoadTextureArray(this ICartographyVisualManifest manifest, bool background = false)
        {
            // Four slices per theme: dirt, dirt effect, cobblestone and cobblestone effect.
            var roads = manifest.AllThemes.Select(x => x.Roads).ToArray();
            var tex = roads[0].DirtTexture;
            var textureArray = new Texture2DArray(tex.width, tex.height, roads.Length * 4, tex.format, true, false)
            {
                name = "RoadTextureArray", 
                anisoLevel = tex.anisoLevel,
                filterMode = tex.filterMode,
                wrapMode = tex.wrapMode
            };
            
            for (var i = 0; i < roads.Length; i++)
            {
                var road = roads[i];
                var index = i * 4;
                CopyTexture(i, "road-dirt",                   road.DirtTexture,        textureArray, index);
                CopyTexture(i, "road-dirt-effect",            road.DirtEffect,         textureArray, index + 1);
                CopyTexture(i, "road-cobblestone",            road.CobblestoneTexture, textureArray, index + 2);
                CopyTexture(i, "road-cobblestone-effect",     road.CobblestoneEffect,  textureArray, index + 3);
            }

            textureArray.Apply();
            return textureArray;
        }

        /// <summary>
        /// Copies each mip level of element 0 of the source into the given slice at the same mip
        /// level.
        /// </summary>
        private static void CopyTexture(int faction, string debug, Texture2D src, Texture2DArray dst, int index)
        {
            if (src == null)
                throw new MissingReferenceException($"Faction {faction} is missing it's {debug}-texture in {dst.name}");

            // Every slice of one array must share its dimensions, so a size mismatch throws before
            // any copy.
            if (src.width != dst.width || src.height != dst.height)
                throw new Exception($"Source ({src.width},{src.height}) and destination ({dst.width},{dst.height}) were not the same size");
            
            for (var i = 0; i < src.mipmapCount; i++)
                Graphics.CopyTexture(src, 0, i, dst, index, i);
        }
    }
}
