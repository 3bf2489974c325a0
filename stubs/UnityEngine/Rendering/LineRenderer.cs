// Stand-in for the game engine's UnityEngine API: line renderer holding its points.
using System;

namespace UnityEngine {
    public sealed class LineRenderer : Renderer {
        private Vector3[] _positions = Array.Empty<Vector3>();

        public int positionCount {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        public bool useWorldSpace { get; set; } = true;

        public bool loop { get; set; }

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public float widthMultiplier { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position) {
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index) => _positions[index];

        public void SetPositions(Vector3[] positions) {
            _positions = (Vector3[])positions.Clone();
        }

        public int GetPositions(Vector3[] positions) {
            int count = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, count);
            return count;
        }

        internal override Bounds LocalBounds {
            get {
                if (_positions.Length == 0) {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                var b = new Bounds(_positions[0], Vector3.zero);
                foreach (Vector3 p in _positions) {
                    b.Encapsulate(p);
                }
                return b;
            }
        }
    }
}
