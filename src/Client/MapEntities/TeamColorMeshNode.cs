/*
 * Encodes a team color index as a gray vertex color on this object's own copy of its mesh, and
 * hides the renderer for negative indices; it acts only in play mode.
 */
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// A wrapper for meshfilter / renderer meshes to enable setting of team flag colors through vertex colors on the mesh
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class TeamColorMeshNode : MonoBehaviour, ITeamColorNode
    {
        /// <summary>
        /// Maps indices 0 to 15 onto gray 0 to 1; for example, index 3 gives 0.2 before conversion
        /// to linear space.
        /// </summary>
        private const float step = 1 / (float) 15;
        
        private Mesh _meshCopy;
        
        private MeshFilter _meshFilter;

        private MeshRenderer _meshRenderer;
        
        private MeshFilter GetMeshFilter()
        {
            if (_meshFilter != null)
            {
                return _meshFilter;
            }

            _meshFilter = GetComponent<MeshFilter>();
            return _meshFilter;
        }
        
        private MeshRenderer GetMeshRenderer()
        {
            if (_meshRenderer != null)
            {
                return _meshRenderer;
            }

            _meshRenderer = GetComponent<MeshRenderer>();
            return _meshRenderer;
        }

        public int Color
        {
            set => SetColor(value);
        }
        
        private void SetColor(int color)
        {
            if (!Application.isPlaying)
                return;

            var gray = step * color;
            var c = new Color(gray, gray, gray);

            c.a = 1;
            SetMeshColor(c.linear);
            // A negative index, such as -1, still writes a clamped gray, but the renderer is
            // turned off.
            GetMeshRenderer().enabled = color >= 0;
        }

        private void SetMeshColor(Color color)
        {
            if (_meshCopy == null)
            {
                // The mesh is copied only on the first call, and later color changes reuse and
                // overwrite that same copy.
                _meshCopy = Instantiate(GetMeshFilter().mesh);
            }
            
            // Every vertex gets the same color, so the whole mesh carries the single index.
            _meshCopy.SetColors(Enumerable.Repeat(color,_meshCopy.vertexCount).ToArray());
            GetMeshFilter().mesh = _meshCopy;
        }
    }
}
