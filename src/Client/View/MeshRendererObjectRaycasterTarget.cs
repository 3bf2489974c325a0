/*
 * Wraps a MeshRenderer as a raycast target that reads its pose from the transform holding the
 * MeshFilter and hands out a copy of the shared mesh, which the caller must destroy.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    public class MeshRendererObjectRaycasterTarget : IObjectRaycasterTarget
    {
        public string name { get; private set; }
        
        public Vector3 position => _meshFilter.transform.position;
        public Quaternion rotation => _meshFilter.transform.rotation;
        public Vector3 scale => _meshFilter.transform.localScale;

        private MeshFilter _meshFilter;

        private bool _isValid;

        /// <summary>
        /// False after Clear, or once the filter's shared mesh is gone.
        /// </summary>
        public bool isValid => _isValid && _meshFilter.sharedMesh != null;

        public MeshRendererObjectRaycasterTarget(MeshRenderer meshRenderer)
        {
            _meshFilter = meshRenderer.GetComponent<MeshFilter>();
            name = _meshFilter.sharedMesh != null ? _meshFilter.sharedMesh.name : meshRenderer.gameObject.name;
            _isValid = true;
        }

        public void Clear()
        {
            _isValid = false;
        }

        public Mesh GenerateMesh()
        {
            // Instantiate returns a new Mesh; ObjectRaycaster destroys it after combining.
            return Object.Instantiate(_meshFilter.sharedMesh);
        }
    }
}
