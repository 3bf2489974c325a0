/*
 * Builds lists of CartographyValueUpdate from sprite pixels and writes such lists into an
 * ICartographyProvider. The Create overloads chain from one value, to a value list with one
 * blocking flag, to a value list with a flag per value; only the last walks the pixels. Apply runs
 * each update through a bounds check, TryGet for the tile's current value, TryResolve for the
 * value the mode allows, and Set to write it. It collects the tiles that actually changed.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Turns stamp sprites into value updates and writes value updates into a map.
    /// </summary>
    public static class CartographyStamps
    {
        /// <summary>
        /// Pixels with at least this alpha mark a stamped tile.
        /// </summary>
        public const float AlphaThreshold = 0.5f;

        /// <summary>
        /// One update per opaque pixel of the sprite, with the sprite's centre pixel on the
        /// position and one pixel per tile.
        /// </summary>
        public static IEnumerable<CartographyValueUpdate> Create(Sprite sprite, CartographyValueType type, int2 position, byte value, bool blocking)
        {
            // Override mode with null modeData writes every opaque pixel unconditionally.
            return Create(sprite, type, position, new[] { value }, blocking, CartographyValueUpdateMode.Override, null);
        }

        /// <summary>
        /// As above, with several candidate values: a pixel's brightness picks among them, dark
        /// pixels the first and white pixels the last.
        /// </summary>
        public static IEnumerable<CartographyValueUpdate> Create(Sprite sprite, CartographyValueType type, int2 position, byte[] values,
                                                                 bool blocking, CartographyValueUpdateMode mode, byte[] modeData)
        {
            // At least one flag, because a null or empty values list still gives each pixel index
            // 0. Example: values null, blocking true gives flags [true], so every pixel gets value
            // 0 and isBlocking true.
            var flags = new bool[Math.Max(1, values?.Length ?? 0)];
            Array.Fill(flags, blocking);
            return Create(sprite, type, position, values, flags, mode, modeData);
        }

        /// <summary>
        /// Writes the updates in order and returns each tile whose map changed, once. Updates
        /// outside the map and marker-only types are skipped.
        /// </summary>
        public static List<int2> Apply(ICartographyProvider provider, CartographyValueUpdate[] updates)
        {
            var changed = new List<int2>();
            if (provider == null || updates == null)
            {
                return changed;
            }

            var seen = new HashSet<int2>();
            foreach (var update in updates)
            {
                var p = update.position;
                // Positions are checked against the provider's size before any read, so stamps
                // hanging over the map edge are clipped.
                if (p.x < 0 || p.y < 0 || p.x >= provider.Width || p.y >= provider.Height)
                {
                    continue;
                }

                // TryGet fails for Blocking, Missions and any other type without a layer, which
                // drops those updates here.
                if (!TryGet(provider, update.type, p, out var current))
                {
                    continue;
                }

                // Writing an unchanged value is skipped, so only real changes are reported. Later
                // updates to the same tile still apply and see the value written by earlier ones.
                if (!TryResolve(update, current, out var next) || next == current)
                {
                    continue;
                }

                Set(provider, update.type, p, next);
                // The set keeps each tile once in the result, in the order of its first change.
                if (seen.Add(p))
                {
                    changed.Add(p);
                }
            }

            return changed;
        }

        private static bool TryResolve(CartographyValueUpdate update, byte current, out byte next)
        {
            // Whether the tile's current value appears in modeData; a null list counts as not
            // listed.
            var listed = update.modeData != null && Array.IndexOf(update.modeData, current) >= 0;
            next = update.value;
            // Example with modeData {3, 5}, current 5, value 7: Keep skips, Mask writes 7, Remove
            // writes 0. With current 4, Keep writes 7, Mask skips, Remove skips.
            switch (update.mode)
            {
                case CartographyValueUpdateMode.Keep:
                    return !listed;
                case CartographyValueUpdateMode.Mask:
                    return listed;
                // Null modeData makes Remove clear any value to 0; otherwise it clears only listed
                // values.
                case CartographyValueUpdateMode.Remove:
                    next = 0;
                    return update.modeData == null || listed;
                // Override, Faction and any other mode write the update's value regardless of the
                // current one.
                default:
                    return true;
            }
        }

        private static bool TryGet(ICartographyProvider provider, CartographyValueType type, int2 p, out byte value)
        {
            switch (type)
            {
                case CartographyValueType.Type: value = provider.GetType(p); return true;
                case CartographyValueType.CustomType: value = provider.GetCustomType(p); return true;
                case CartographyValueType.Elevation: value = provider.GetElevation(p); return true;
                // Theme and Faction both read the theme layer; Set mirrors this.
                case CartographyValueType.Theme:
                case CartographyValueType.Faction: value = provider.GetTheme(p); return true;
                case CartographyValueType.Water: value = provider.GetWater(p); return true;
                case CartographyValueType.Decoration: value = provider.GetDecoration(p); return true;
                case CartographyValueType.StandaloneDecoration: value = provider.GetStandaloneDecoration(p); return true;
                case CartographyValueType.Effect: value = provider.GetEffect(p); return true;
                case CartographyValueType.Road: value = provider.GetRoad(p); return true;
                case CartographyValueType.Bridge: value = provider.GetBridge(p); return true;
                case CartographyValueType.Variation: value = provider.GetVariation(p); return true;
                default: value = 0; return false;
            }
        }

        private static void Set(ICartographyProvider provider, CartographyValueType type, int2 p, byte value)
        {
            switch (type)
            {
                case CartographyValueType.Type: provider.SetType(p, value); break;
                case CartographyValueType.CustomType: provider.SetCustomType(p, value); break;
                case CartographyValueType.Elevation: provider.SetElevation(p, value); break;
                case CartographyValueType.Theme:
                case CartographyValueType.Faction: provider.SetTheme(p, value); break;
                case CartographyValueType.Water: provider.SetWater(p, value); break;
                case CartographyValueType.Decoration: provider.SetDecoration(p, value); break;
                case CartographyValueType.StandaloneDecoration: provider.SetStandaloneDecoration(p, value); break;
                case CartographyValueType.Effect: provider.SetEffect(p, value); break;
                case CartographyValueType.Road: provider.SetRoad(p, value); break;
                case CartographyValueType.Bridge: provider.SetBridge(p, value); break;
                // Set has no default because Apply only calls it after TryGet accepted the same
                // type.
                case CartographyValueType.Variation: provider.SetVariation(p, value); break;
            }
        }

        /// <summary>
        /// As above, with a blocking flag per candidate value: a pixel blocks when the flag at the
        /// index of the value it picked is set. A missing or shorter flag list means not blocking.
        /// </summary>
        public static IEnumerable<CartographyValueUpdate> Create(Sprite sprite, CartographyValueType type, int2 position, byte[] values,
                                                                 bool[] blocking, CartographyValueUpdateMode mode, byte[] modeData)
        {
            var result = new List<CartographyValueUpdate>();
            var texture = sprite != null ? sprite.texture : null;
            if (texture == null)
            {
                return result;
            }

            var width = texture.width;
            var height = texture.height;
            // Integer halves put the centre pixel on position. Width 5 gives origin 2 and offsets
            // -2 to +2; width 4 gives offsets -2 to +1.
            var originX = width / 2;
            var originY = height / 2;

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var pixel = texture.GetPixel(x, y);
                    // Pixels below the alpha threshold produce no update at all, not an update
                    // with value 0.
                    if (pixel.a < AlphaThreshold)
                    {
                        continue;
                    }

                    byte value = 0;
                    var index = 0;
                    if (values != null && values.Length > 0)
                    {
                        // Brightness is the mean of r, g and b, clamped to [0, 1], then scaled to
                        // an index. With 3 values, 0.6 gives 1.2, so index 1, and 0.8 gives 1.6,
                        // so index 2. Math.Round rounds midpoints to even: with 2 values, 0.5
                        // gives index 0.
                        var brightness = Math.Max(0f, Math.Min(1f, (pixel.r + pixel.g + pixel.b) / 3f));
                        index = (int)Math.Round(brightness * (values.Length - 1));
                        value = values[index];
                    }

                    // A pixel blocks only when the flag at its chosen index exists and is set.
                    result.Add(new CartographyValueUpdate
                    {
                        position = new int2(position.x + x - originX, position.y + y - originY),
                        type = type,
                        mode = mode,
                        value = value,
                        isBlocking = blocking != null && index < blocking.Length && blocking[index],
                        modeData = modeData
                    });
                }
            }

            return result;
        }
    }
}
