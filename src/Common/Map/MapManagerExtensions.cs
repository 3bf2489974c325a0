/*
 * Copies every byte layer of one cell from one IMap to a cell of another, reading each layer from
 * the source and passing it to the matching setter on the target. Per-cell colour is not copied.
 */
using SongsOfConquest;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
    public static class MapManagerExtensions
    {
        /// <summary>
        /// When the target is a MapManager, these setters only queue changes, so nothing shows
        /// until Apply runs on the target. The source getters for theme, type, elevation and
        /// similar layers throw for a point outside the source map.
        /// </summary>
        public static void CopyTo(this IMap mapToCopyFrom, IMap mapToCopyTo, Vector2Int fromPoint, Vector2Int toPoint)
        {
            mapToCopyTo.SetDecoration(toPoint, mapToCopyFrom.GetDecoration(fromPoint));
            mapToCopyTo.SetEffect(toPoint, mapToCopyFrom.GetEffect(fromPoint));
            mapToCopyTo.SetElevation(toPoint, mapToCopyFrom.GetElevation(fromPoint));
            mapToCopyTo.SetRoad(toPoint, mapToCopyFrom.GetRoad(fromPoint));
            mapToCopyTo.SetBridge(toPoint, mapToCopyFrom.GetBridge(fromPoint));
            mapToCopyTo.SetTheme(toPoint, mapToCopyFrom.GetTheme(fromPoint));
            mapToCopyTo.SetType(toPoint, mapToCopyFrom.GetType(fromPoint));
            mapToCopyTo.SetCustomType(toPoint, mapToCopyFrom.GetCustomType(fromPoint));
            mapToCopyTo.SetVariation(toPoint, mapToCopyFrom.GetVariation(fromPoint));
            mapToCopyTo.SetWater(toPoint, mapToCopyFrom.GetWater(fromPoint));
            mapToCopyTo.SetStandaloneDecoration(toPoint, mapToCopyFrom.GetStandaloneDecoration(fromPoint));
        }
    }
}
