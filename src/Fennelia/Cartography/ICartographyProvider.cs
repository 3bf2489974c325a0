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
        byte GetElevation(int index);
        void SetElevation(int2 point, byte value);
        byte GetDecoration(int2 point);
        byte GetDecoration(int index);
        void SetDecoration(int2 point, byte value);
        byte GetEffect(int2 point);
        byte GetEffect(int index);
        void SetEffect(int2 point, byte value);
        byte GetWater(int2 point);
        byte GetWater(int index);
        void SetWater(int2 point, byte value);
        byte GetStandaloneDecoration(int2 point);
        byte GetStandaloneDecoration(int index);
        void SetStandaloneDecoration(int2 point, byte value);
        byte GetVariation(int2 point);
        byte GetVariation(int index);
        void SetVariation(int2 point, byte value);
        byte GetRoad(int2 point);
        byte GetRoad(int index);
        void SetRoad(int2 point, byte value);
        byte GetBridge(int2 point);
        byte GetBridge(int index);
        void SetBridge(int2 point, byte value);
        float3 GetTintColor(int2 point);
        float3 GetTintColor(int index);
        void SetTintColor(int2 point, float3 value);
        int GetColorIndex(int2 point);
        int GetColorIndex(int index);
        void SetColorIndex(int2 point, int value);
        bool GetAllowBrushes(int index);
        int2 GetSeedOffset();
    }
}
