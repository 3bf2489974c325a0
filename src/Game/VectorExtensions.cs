using System.Collections.Generic;
using Fennelia.Grid;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Grid helpers on map points: battle maps are hex grids in offset rows, adventure maps square.
/// </summary>
public static class VectorExtensions
{
    /// <summary>
    /// The eight offsets around a square tile, diagonals included.
    /// </summary>
    public static readonly Vector2Int[] NeighboursRelativeEight =
    {
        new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(0, 1), new Vector2Int(-1, 1),
        new Vector2Int(-1, 0), new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1)
    };

    private static readonly Translator HexTranslator = new Translator { type = TranslatorType.Flat };

    public static int2 ToInt2(this Vector2Int point) => new int2(point.x, point.y);

    public static Vector2Int ToVector2Int(this int2 point) => new Vector2Int(point.x, point.y);

    /// <summary>
    /// Lays a map point on the ground plane: x stays x, y becomes z.
    /// </summary>
    public static Vector3 ToVector3(this Vector2Int point) => new Vector3(point.x, 0f, point.y);

    public static Vector3 ToVector3(this float3 value) => new Vector3(value.x, value.y, value.z);

    public static float3 UpdateHeight(this float3 value, float height) => new float3(value.x, height, value.z);

    /// <summary>
    /// The six hexes around the point; the result may include hexes outside the map.
    /// </summary>
    public static List<Vector2Int> GetNeighbourHexes(this Vector2Int point)
    {
        var result = new List<Vector2Int>(6);
        var p = point.ToInt2();
        for (var n = 0; n < HexTranslator.diagonalNeighborCount; n++)
        {
            result.Add(HexTranslator.GetDiagonalNeighbor(p, n).ToVector2Int());
        }

        return result;
    }

    /// <summary>
    /// The eight square tiles around the point; the result may include tiles outside the map.
    /// </summary>
    public static List<Vector2Int> GetNeighbourPoints(this Vector2Int point)
    {
        var result = new List<Vector2Int>(NeighboursRelativeEight.Length);
        foreach (var offset in NeighboursRelativeEight)
        {
            result.Add(new Vector2Int(point.x + offset.x, point.y + offset.y));
        }

        return result;
    }

    /// <summary>
    /// The hexes around the point that lie one step closer to the target: on a straight line at
    /// distance 2 that is the single hex in between, otherwise the two hexes flanking the way.
    /// </summary>
    public static List<Vector2Int> GetNeighboringHexesTowards(this Vector2Int point, Vector2Int target)
    {
        var result = new List<Vector2Int>(2);
        var from = point.ToInt2();
        var to = target.ToInt2();
        var distance = HexTranslator.Distance(from, to);
        if (distance == 0)
        {
            return result;
        }

        for (var n = 0; n < HexTranslator.diagonalNeighborCount; n++)
        {
            var neighbour = HexTranslator.GetDiagonalNeighbor(from, n);
            if (HexTranslator.Distance(neighbour, to) == distance - 1)
            {
                result.Add(neighbour.ToVector2Int());
            }
        }

        return result;
    }
}
