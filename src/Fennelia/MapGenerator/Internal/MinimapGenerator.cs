/*
 * Builds a one-pixel-per-tile texture by asking the provider for each tile's minimap code and
 * turning that code into a colour. Before drawing, one colour per theme is sampled from the centre
 * pixel of that theme's texture, or GroundColor when the texture is missing. These colours are
 * cached for the per-tile lookups. Generate gives null without a provider or with a non-positive
 * size, and it also gives null after Dispose clears the provider.
 */
using System;
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.MapGenerator.Internal
{
    /// <summary>
    /// Draws a map image with one pixel per tile from the provider's minimap codes: custom types in
    /// their own colour, blocking decorations dark, water blue, other ground in its theme's colour.
    /// </summary>
    public class MinimapGenerator : IDisposable
    {
        /// <summary>
        /// Decoration code the minimap provider gives tiles whose decoration blocks movement.
        /// </summary>
        public const byte BlockingDecorationCode = 6;

        private static readonly Color WaterColor = new Color(0.18f, 0.33f, 0.55f, 1f);
        private static readonly Color BlockedColor = new Color(0.15f, 0.15f, 0.12f, 1f);
        private static readonly Color GroundColor = new Color(0.45f, 0.5f, 0.35f, 1f);

        private readonly int2 _size;
        private IMinimapGeneratorProvider _provider;
        private Color[] _themeColors;

        public MinimapGenerator(int2 size, IMinimapGeneratorProvider provider)
        {
            _size = size;
            _provider = provider;
        }

        public Texture2D Generate()
        {
            if (_provider == null || _size.x <= 0 || _size.y <= 0)
            {
                return null;
            }

            // A negative theme count yields an empty cache, so every ground tile then uses
            // GroundColor.
            _themeColors = new Color[Math.Max(0, _provider.themeCount)];
            for (var i = 0; i < _themeColors.Length; i++)
            {
                var texture = _provider.GetThemeTexture(i);
                _themeColors[i] = texture != null ? texture.GetPixel(texture.width / 2, texture.height / 2) : GroundColor;
            }

            var result = new Texture2D(_size.x, _size.y);
            for (var y = 0; y < _size.y; y++)
            {
                for (var x = 0; x < _size.x; x++)
                {
                    // Tile (x, y) maps straight to texture pixel (x, y).
                    result.SetPixel(x, y, GetColor(_provider.GetTile(new int2(x, y))));
                }
            }

            result.Apply();
            return result;
        }

        public void Dispose()
        {
            _provider = null;
            _themeColors = null;
        }

        /// <summary>
        /// Checks run in a fixed priority: a known custom type, then a blocking decoration, then
        /// any positive type as water, then the theme colour. Custom types count from 1, so
        /// customType 1 reads provider colour 0, and a value past customTypeCount falls through to
        /// the later checks.
        /// </summary>
        private Color GetColor(MinimapTile tile)
        {
            if (tile.customType > 0 && tile.customType - 1 < _provider.customTypeCount)
            {
                return _provider.GetCustomTypeColor(tile.customType - 1);
            }

            if (tile.decoration == BlockingDecorationCode)
            {
                return BlockedColor;
            }

            if (tile.type > 0)
            {
                return WaterColor;
            }

            // A theme index past the cached colours falls back to GroundColor.
            return tile.theme < _themeColors.Length ? _themeColors[tile.theme] : GroundColor;
        }
    }
}
