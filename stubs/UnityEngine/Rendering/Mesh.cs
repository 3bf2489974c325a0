// Stand-in for the game engine's UnityEngine API: mesh geometry kept in memory (vertices, uvs, colours, triangles).
using System;
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine {
    /// <summary>
    /// Always reports itself readable, where Unity can mark a mesh non-readable so that reading its
    /// data fails.
    /// </summary>
    public sealed class Mesh : Object, ICloneableEngineObject {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private Vector3[] _normals = Array.Empty<Vector3>();
        private Color[] _colors = Array.Empty<Color>();
        private readonly Dictionary<int, Vector2[]> _uvs = new Dictionary<int, Vector2[]>();
        private readonly List<int[]> _subMeshes = new List<int[]> { Array.Empty<int>() };

        public bool isReadable => true;

        public int vertexCount => _vertices.Length;

        public Bounds bounds { get; set; }

        public int subMeshCount {
            get => _subMeshes.Count;
            set {
                while (_subMeshes.Count < value) {
                    _subMeshes.Add(Array.Empty<int>());
                }
                while (_subMeshes.Count > value && _subMeshes.Count > 0) {
                    _subMeshes.RemoveAt(_subMeshes.Count - 1);
                }
            }
        }

        public Vector3[] vertices {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>();
        }

        public Color[] colors {
            get => (Color[])_colors.Clone();
            set => _colors = value != null ? (Color[])value.Clone() : Array.Empty<Color>();
        }

        public Vector2[] uv {
            get => GetUvChannel(0);
            set => _uvs[0] = value != null ? (Vector2[])value.Clone() : Array.Empty<Vector2>();
        }

        private Vector2[] GetUvChannel(int channel) => _uvs.TryGetValue(channel, out Vector2[] uvs) ? (Vector2[])uvs.Clone() : Array.Empty<Vector2>();

        /// <summary>
        /// keepVertexLayout is ignored, as there is no vertex layout to keep.
        /// </summary>
        public void Clear(bool keepVertexLayout) {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _colors = Array.Empty<Color>();
            _uvs.Clear();
            for (int i = 0; i < _subMeshes.Count; i++) {
                _subMeshes[i] = Array.Empty<int>();
            }
        }

        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;

        public void SetColors(Color[] inColors) => colors = inColors;

        public void SetUVs(int channel, List<Vector2> uvs) => _uvs[channel] = uvs.ToArray();

        public void SetUVs(int channel, Vector2[] uvs) => _uvs[channel] = (Vector2[])uvs.Clone();

        /// <summary>
        /// An index past the last submesh adds submeshes here, where Unity reports the index as out
        /// of bounds and sets nothing; triangle indices are not checked against the vertex count
        /// either, unlike Unity.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) {
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            _subMeshes[submesh] = (int[])triangles.Clone();
        }

        public void RecalculateBounds() {
            if (_vertices.Length == 0) {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        public void RecalculateNormals() {
            var normals = new Vector3[_vertices.Length];
            foreach (int[] sub in _subMeshes) {
                for (int i = 0; i + 2 < sub.Length; i += 3) {
                    Vector3 a = _vertices[sub[i]];
                    Vector3 b = _vertices[sub[i + 1]];
                    Vector3 c = _vertices[sub[i + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    normals[sub[i]] += n;
                    normals[sub[i + 1]] += n;
                    normals[sub[i + 2]] += n;
                }
            }
            for (int i = 0; i < normals.Length; i++) {
                normals[i] = normals[i].normalized;
            }
            _normals = normals;
        }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true);

        /// <summary>
        /// mergeSubMeshes is ignored and the result is always one submesh, where Unity keeps one
        /// submesh per instance when it is false; only positions and the first uv channel are taken
        /// from the sources, so their colours, normals and other uv channels are not carried over.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) {
            var verts = new List<Vector3>();
            var uv0 = new List<Vector2>();
            var tris = new List<int>();
            foreach (CombineInstance ci in combine) {
                if ((object)ci.mesh == null) {
                    continue;
                }
                int offset = verts.Count;
                Vector2[] srcUv = ci.mesh.uv;
                Vector3[] srcVerts = ci.mesh._vertices;
                for (int i = 0; i < srcVerts.Length; i++) {
                    verts.Add(ci.transform.MultiplyPoint3x4(srcVerts[i]));
                    uv0.Add(i < srcUv.Length ? srcUv[i] : Vector2.zero);
                }
                int[] sub = ci.mesh._subMeshes[Math.Min(ci.subMeshIndex, ci.mesh._subMeshes.Count - 1)];
                foreach (int t in sub) {
                    tris.Add(t + offset);
                }
            }
            _vertices = verts.ToArray();
            _uvs[0] = uv0.ToArray();
            _subMeshes.Clear();
            _subMeshes.Add(tris.ToArray());
            RecalculateBounds();
        }

        Object ICloneableEngineObject.CloneEngineObject() {
            var copy = new Mesh();
            copy._vertices = (Vector3[])_vertices.Clone();
            copy._normals = (Vector3[])_normals.Clone();
            copy._colors = (Color[])_colors.Clone();
            foreach (KeyValuePair<int, Vector2[]> pair in _uvs) {
                copy._uvs[pair.Key] = (Vector2[])pair.Value.Clone();
            }
            copy._subMeshes.Clear();
            foreach (int[] sub in _subMeshes) {
                copy._subMeshes.Add((int[])sub.Clone());
            }
            copy.bounds = bounds;
            return copy;
        }

        // Ray test against all triangles in local space; used by MeshCollider.
        internal bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance, out Vector3 point) {
            distance = float.PositiveInfinity;
            point = Vector3.zero;
            bool hit = false;
            foreach (int[] sub in _subMeshes) {
                for (int i = 0; i + 2 < sub.Length; i += 3) {
                    if (IntersectTriangle(origin, direction, _vertices[sub[i]], _vertices[sub[i + 1]], _vertices[sub[i + 2]], out float t) && t < distance) {
                        distance = t;
                        hit = true;
                    }
                }
            }
            if (hit) {
                point = origin + direction * distance;
            }
            return hit;
        }

        private static bool IntersectTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t) {
            t = 0f;
            Vector3 e1 = b - a;
            Vector3 e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1E-08f) {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) {
                return false;
            }
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }
    }
}
