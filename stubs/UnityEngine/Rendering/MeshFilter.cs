// Stand-in for the game engine's UnityEngine API: holds the mesh a renderer shows.
namespace UnityEngine {
    public sealed class MeshFilter : Component {
        private Mesh _sharedMesh;
        private bool _ownsMesh;

        public Mesh sharedMesh {
            get => _sharedMesh;
            set {
                _sharedMesh = value;
                _ownsMesh = false;
            }
        }

        // Like the engine, reading 'mesh' makes a private copy of a shared mesh the first time.
        public Mesh mesh {
            get {
                if (!_ownsMesh && (object)_sharedMesh != null) {
                    _sharedMesh = Instantiate(_sharedMesh);
                    _ownsMesh = true;
                }
                return _sharedMesh;
            }
            set {
                _sharedMesh = value;
                _ownsMesh = true;
            }
        }
    }
}
