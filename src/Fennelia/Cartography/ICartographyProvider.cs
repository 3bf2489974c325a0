/*
 * Each tile layer is a byte read and written by map point. Theme, type, custom type, decoration
 * and water can also be read by a flat index, which CartographyRenderer computes as y * Width + x.
 * Every setter takes a point only, and GetAllowBrushes is read only by index. Width and Height
 * bound both forms of address. OnReload and OnPositionChanged are settable delegates, so assigning
 * one replaces every handler added before it.
 */
using System;
using Unity.Mathematics;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Per-tile map layers the cartography system reads and writes, addressed by point or by
    /// row-major index, plus notifications when tiles change or the whole map is replaced.
    /// </summary>
    public interface ICartographyProvider
    {
        Action OnReload { get; set; }
        Action<int2[]> OnPositionChanged { get; set; }

        int Width { get; }
        int Height { get; }

        byte GetTheme(int2 point);
        byte GetTheme(int index);
        void SetTheme(int2 point, byte value);
        byte GetType(int2 point);
        byte GetType(int index);
        void SetType(int2 point, byte value);
        byte GetCustomType(int2 point);
        byte GetCustomType(int index);
        void SetCustomType(int2 point, byte value);
        byte GetElevation(int2 point);
        void SetElevation(int2 point, byte value);
        byte GetDecoration(int2 point);
        byte GetDecoration(int index);
        void SetDecoration(int2 point, byte value);
        byte GetEffect(int2 point);
        void SetEffect(int2 point, byte value);
        byte GetWater(int2 point);
        byte GetWater(int index);
        void SetWater(int2 point, byte value);
        byte GetStandaloneDecoration(int2 point);
        void SetStandaloneDecoration(int2 point, byte value);
        byte GetVariation(int2 point);
        void SetVariation(int2 point, byte value);
        byte GetRoad(int2 point);
        void SetRoad(int2 point, byte value);
        byte GetBridge(int2 point);
        void SetBridge(int2 point, byte value);
        bool GetAllowBrushes(int index);
    }
}
