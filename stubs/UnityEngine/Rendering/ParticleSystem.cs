// Stand-in for the game engine's UnityEngine API: particle system holding play state and emitter shape; emits nothing.
namespace UnityEngine {
    /// <summary>
    /// Play and Stop only flip isPlaying, here and on child systems when withChildren is true.
    /// </summary>
    public sealed class ParticleSystem : Component {
        [System.Serializable]
        internal sealed class ShapeState {
            public ParticleSystemShapeType ShapeType = ParticleSystemShapeType.Cone;
            public Vector3 Position;
            public Vector3 Scale = Vector3.one;
        }

        private readonly ShapeState _shape = new ShapeState();

        public bool isPlaying { get; private set; }

        public ShapeModule shape => new ShapeModule(_shape);

        public void Play() {
            Play(true);
        }

        public void Play(bool withChildren) {
            isPlaying = true;
            if (withChildren) {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>()) {
                    child.isPlaying = true;
                }
            }
        }

        public void Stop() {
            Stop(true);
        }

        public void Stop(bool withChildren) {
            isPlaying = false;
            if (withChildren) {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true)) {
                    child.isPlaying = false;
                }
            }
        }

        // A handle: setting values writes through to the particle system.
        public struct ShapeModule {
            private readonly ShapeState _state;

            internal ShapeModule(ShapeState state) {
                _state = state;
            }

            public ParticleSystemShapeType shapeType {
                get => _state.ShapeType;
                set => _state.ShapeType = value;
            }

            public Vector3 position {
                get => _state.Position;
                set => _state.Position = value;
            }

            public Vector3 scale {
                get => _state.Scale;
                set => _state.Scale = value;
            }
        }
    }

    public enum ParticleSystemShapeType {
        Cone = 4,
        Rectangle = 18
    }
}
