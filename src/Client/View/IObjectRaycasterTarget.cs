/*
 * A raycast target with a name, position, rotation, scale and validity flag that can generate a
 * mesh or clear itself.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    public interface IObjectRaycasterTarget
    {
        string name { get; }
        Vector3 position { get; }
        Quaternion rotation { get; }
        Vector3 scale { get; }
        bool isValid { get; }
        void Clear();
        Mesh GenerateMesh();
    }
}
