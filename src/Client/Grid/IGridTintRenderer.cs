/*
 * Declares a renderer that tints grid points given with an origin, with optional explicit color,
 * and clears them.
 */
using UnityEngine;
using Unity.Mathematics;
namespace SongsOfConquest.Client.Grid
{
    public interface IGridTintRenderer
    {
        void Clear();
        void Set(int2 origin, int2[] points, GridTintSettings settings);
        void Set(int2 origin, int2[] points, GridTintSettings settings, Color color);
    }
}
