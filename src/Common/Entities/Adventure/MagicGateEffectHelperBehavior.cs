using System.Linq;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Uses an instanced mesh, so each gate holds its own mesh copy and the shared asset is left
    /// unchanged.
    /// </summary>
    public class MagicGateEffectHelperBehavior : MonoBehaviour
    {
        // Passes the position of the magic gate to the shader so it knows where the origin is.
        private void Awake()
        {
            var filter = GetComponent<MeshFilter>();
            var runtimeMesh = Instantiate(filter.mesh);
            var position = new Vector2(transform.position.x, transform.position.z);
            var positions = Enumerable.Repeat(position, runtimeMesh.vertexCount).ToArray();
            // Every vertex gets the same value in UV channel 1: the gate's world position on the
            // ground plane, taken from x and z.
            runtimeMesh.SetUVs(1, positions);
            filter.mesh = runtimeMesh;
        }
    }
}
