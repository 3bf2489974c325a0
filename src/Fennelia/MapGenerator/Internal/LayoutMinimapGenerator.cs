/*
 * Renders a layout into a square colour texture. The whole buffer is first filled with the
 * background colour. Each connection then draws a straight line between the rectangle centres of
 * its two nodes. Each node then draws a disc on top of those lines, sized by its fill and coloured
 * by its player. Settings may be null; in that case built-in defaults stand in for every setting.
 * Because discs are drawn after lines, they cover the line ends at region centres.
 */
using System;
using Fennelia.MapGenerator.UVX;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.MapGenerator.Internal
{
    /// <summary>
    /// Draws a layout as a preview image: a disc per region (coloured by its player, if any) and a
    /// line per connection.
    /// </summary>
    public class LayoutMinimapGenerator
    {
        private readonly LayoutMinimapGeneratorSettings _settings;

        public LayoutMinimapGenerator(LayoutMinimapGeneratorSettings settings)
        {
            _settings = settings;
        }

        public Texture2D Generate(MapGeneratorLayout layout)
        {
            // The side is at least 8 pixels, so a Resolution of 4 still gives an 8×8 image; null
            // settings give 128.
            var size = Math.Max(8, _settings != null ? _settings.Resolution : 128);
            var background = _settings != null ? _settings.BackgroundColor : Color.black;
            var pixels = new Color[size * size];
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = background;
            }

            // Null node or connection arrays are treated as empty, so an empty layout yields a
            // plain background image.
            var nodes = layout.nodes ?? Array.Empty<MapGeneratorLayoutNode>();
            foreach (var connection in layout.connections ?? Array.Empty<MapGeneratorLayoutConnection>())
            {
                // A connection is drawn only when both of its ids match a node; otherwise it is
                // skipped silently.
                if (TryGetCenter(nodes, connection.nodeFrom, out var a) && TryGetCenter(nodes, connection.nodeTo, out var b))
                {
                    DrawLine(pixels, size, a, b, _settings != null ? _settings.ConnectionColor : Color.white);
                }
            }

            foreach (var node in nodes)
            {
                var center = (node.minPoint + node.maxPoint) * 0.5f;
                // Radius grows with the square root of fill (floored at 0.05), so disc area grows
                // roughly in step with fill: RegionRadius 0.08 and fill 0.25 give 0.04, which
                // DrawDisc at size 128 turns into ceil(5.12) = 6 pixels.
                var radius = (_settings != null ? _settings.RegionRadius : 0.08f) * (float)Math.Sqrt(Math.Max(0.05f, node.fill));
                DrawDisc(pixels, size, center, radius, GetColor(node.player));
            }

            var texture = new Texture2D(size, size);
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    // The buffer is row-major (y * size + x), and buffer row y becomes texture row
                    // y.
                    texture.SetPixel(x, y, pixels[y * size + x]);
                }
            }

            // Apply pushes the SetPixel changes into the texture; without it the drawn pixels do
            // not show.
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Players are numbered from 1, so player n takes PlayerColors[n - 1]. Player 0, or a
        /// player past the palette (player 3 with two colours), falls back to RegionColor.
        /// </summary>
        private Color GetColor(byte player)
        {
            if (_settings == null)
            {
                return Color.white;
            }

            if (player > 0 && _settings.PlayerColors != null && player - 1 < _settings.PlayerColors.Length)
            {
                return _settings.PlayerColors[player - 1];
            }

            return _settings.RegionColor;
        }

        /// <summary>
        /// Linear search that returns the centre of the first node with the id; duplicate ids
        /// resolve to the earliest node.
        /// </summary>
        private static bool TryGetCenter(MapGeneratorLayoutNode[] nodes, int id, out float2 center)
        {
            foreach (var node in nodes)
            {
                if (node.id == id)
                {
                    center = (node.minPoint + node.maxPoint) * 0.5f;
                    return true;
                }
            }

            center = default;
            return false;
        }

        private static void DrawDisc(Color[] pixels, int size, float2 center, float radius, Color color)
        {
            var c = LayoutSpace.ToTile(center, size);
            // The radius share is rounded up to whole pixels, and a pixel is filled when its
            // integer offset lies within that radius; parts outside the image are clipped.
            var r = (int)Math.Ceiling(radius * size);
            for (var y = c.y - r; y <= c.y + r; y++)
            {
                for (var x = c.x - r; x <= c.x + r; x++)
                {
                    if (x < 0 || y < 0 || x >= size || y >= size)
                    {
                        continue;
                    }

                    var dx = x - c.x;
                    var dy = y - c.y;
                    if (dx * dx + dy * dy <= r * r)
                    {
                        pixels[y * size + x] = color;
                    }
                }
            }
        }

        private static void DrawLine(Color[] pixels, int size, float2 from, float2 to, Color color)
        {
            var a = LayoutSpace.ToTile(from, size);
            var b = LayoutSpace.ToTile(to, size);
            // Steps equal the larger axis difference, so each step moves at most one pixel per
            // axis and the line has no gaps. From (0,0) to (4,1) this gives five pixels; equal
            // ends give a single pixel with t = 0.
            var steps = Math.Max(Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
            for (var i = 0; i <= steps; i++)
            {
                var t = steps == 0 ? 0f : (float)i / steps;
                var x = (int)Math.Round(a.x + (b.x - a.x) * t);
                var y = (int)Math.Round(a.y + (b.y - a.y) * t);
                if (x >= 0 && y >= 0 && x < size && y < size)
                {
                    pixels[y * size + x] = color;
                }
            }
        }
    }
}
