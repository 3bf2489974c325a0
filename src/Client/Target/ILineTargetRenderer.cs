/*
 * Draws a line target between two points with a length and modified or blocked flags, and clears
 * it or is disposed.
 */
using UnityEngine;
using System;

namespace SongsOfConquest.Client.Target
{
    public interface ILineTargetRenderer : IDisposable
    {
        /// <summary>
        /// The four overloads cover every pairing of Vector2Int grid and Vector3 world endpoints.
        /// </summary>
        void Draw(Vector2Int from, Vector2Int to, int length, bool useModified = false, bool isBlocked = false);
        void Draw(Vector3 from, Vector3 to, int length, bool useModified = false, bool isBlocked = false);
        void Draw(Vector3 from, Vector2Int to, int length, bool useModified = false, bool isBlocked = false);
        void Draw(Vector2Int from, Vector3 to, int length, bool useModified = false, bool isBlocked = false);
        void Clear();
    }
}
