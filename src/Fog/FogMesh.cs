/*
 * Builds one Unity mesh from six four-vertex quads around a width-by-depth rectangle moved by
 * offset. The five quads at y 0 tile a three-by-three area from -width to 2*width in x and -depth
 * to 2*depth in z, with the center quad in the middle. UVs follow position in units of width and
 * depth, so the center spans 0 to 1 and the surround spans -1 to 2. The mesh is built once in the
 * constructor and handed out by Get.
 */
using System;
using UnityEngine;

namespace Fog
{
    class FogMesh : IDisposable
    {
        /// <summary>
        /// Drops the second copy of the center quad 0.1 units below the others on y.
        /// </summary>
        const float PARTIAL_OFFSET = -0.1f;
    
        Mesh _mesh;

        public FogMesh(int width, int depth, Vector3 offset)
        {
            // Six quads at four vertices each give 24 vertices. The index array holds 30 entries,
            // five quads of two triangles each.
            Vector3[] vertices = new Vector3[4 * 6];
            Vector2[] uvs = new Vector2[4 * 6];
            int[] indices = new int[3 * 2 * 5];
        
            int height = 0;

            // Center quad with corners (0,0) to (width,depth) in x and z.
            vertices[0] = new Vector3(0, height, 0) + offset;
            vertices[1] = new Vector3(0, height, depth) + offset;
            vertices[2] = new Vector3(width, height, depth) + offset;
            vertices[3] = new Vector3(width, height, 0) + offset;
            uvs[0] = new Vector2(0, 0);
            uvs[1] = new Vector2(0, 1);
            uvs[2] = new Vector2(1, 1);
            uvs[3] = new Vector2(1, 0);
            // Triangles 0-1-2 and 0-2-3 share the diagonal 0-2. Each later quad repeats this
            // pattern from its own first vertex.
            indices[0] = 0;
            indices[1] = 1;
            indices[2] = 2;
            indices[3] = 0;
            indices[4] = 2;
            indices[5] = 3;
        
            // Same footprint and UVs as the center quad, only lowered by PARTIAL_OFFSET.
            vertices[4] = new Vector3(0, height + PARTIAL_OFFSET, 0) + offset;
            vertices[5] = new Vector3(0, height + PARTIAL_OFFSET, depth) + offset;
            vertices[6] = new Vector3(width, height + PARTIAL_OFFSET, depth) + offset;
            vertices[7] = new Vector3(width, height + PARTIAL_OFFSET, 0) + offset;
            uvs[4] = new Vector2(0, 0);
            uvs[5] = new Vector2(0, 1);
            uvs[6] = new Vector2(1, 1);
            uvs[7] = new Vector2(1, 0);
        
            // Far strip from x -width to 2*width and z depth to 2*depth, so it also covers both
            // far corners. For example, x at 2*width maps to u 2.
            vertices[8] = new Vector3(-width, height, depth) + offset;
            vertices[9] = new Vector3(-width, height, 2 * depth) + offset;
            vertices[10] = new Vector3(2 * width, height, 2 * depth) + offset;
            vertices[11] = new Vector3(2 * width, height, depth) + offset;
            uvs[8] = new Vector2(-1, 1);
            uvs[9] = new Vector2(-1, 2);
            uvs[10] = new Vector2(2, 2);
            uvs[11] = new Vector2(2, 1);
            indices[6] = 8;
            indices[7] = 9;
            indices[8] = 10;
            indices[9] = 8;
            indices[10] = 10;
            indices[11] = 11;
        
            // Left of center. Its right edge matches vertices 0 and 1 in position, but these are
            // separate vertices.
            vertices[12] = new Vector3(-width, height, 0) + offset;
            vertices[13] = new Vector3(-width, height, depth) + offset;
            vertices[14] = new Vector3(0, height, depth) + offset;
            vertices[15] = new Vector3(0, height, 0) + offset;
            uvs[12] = new Vector2(-1, 0);
            uvs[13] = new Vector2(-1, 1);
            uvs[14] = new Vector2(0, 1);
            uvs[15] = new Vector2(0, 0);
            indices[12] = 12;
            indices[13] = 13;
            indices[14] = 14;
            indices[15] = 12;
            indices[16] = 14;
            indices[17] = 15;

            // Right of center, from x width to 2*width.
            vertices[16] = new Vector3(width, height, 0) + offset;
            vertices[17] = new Vector3(width, height, depth) + offset;
            vertices[18] = new Vector3(2 * width, height, depth) + offset;
            vertices[19] = new Vector3(2 * width, height, 0) + offset;
            uvs[16] = new Vector2(1, 0);
            uvs[17] = new Vector2(1, 1);
            uvs[18] = new Vector2(2, 1);
            uvs[19] = new Vector2(2, 0);
            indices[18] = 16;
            indices[19] = 17;
            indices[20] = 18;
            indices[21] = 16;
            indices[22] = 18;
            indices[23] = 19;
        
            // Near strip from z -depth to 0 that also covers both near corners, closing the
            // three-by-three tiling.
            vertices[20] = new Vector3(-width, height, -depth) + offset;
            vertices[21] = new Vector3(-width, height, 0) + offset;
            vertices[22] = new Vector3(2 * width, height, 0) + offset;
            vertices[23] = new Vector3(2 * width, height, -depth) + offset;
            uvs[20] = new Vector2(-1, -1);
            uvs[21] = new Vector2(-1, 0);
            uvs[22] = new Vector2(2, 0);
            uvs[23] = new Vector2(2, -1);
            indices[24] = 20;
            indices[25] = 21;
            indices[26] = 22;
            indices[27] = 20;
            indices[28] = 22;
            indices[29] = 23;

            _mesh = new Mesh();
            _mesh.subMeshCount = 1;
            _mesh.vertices = vertices;
            _mesh.uv = uvs;
            _mesh.SetTriangles(indices, 0);
            // Normals come from the triangles, so they depend on the index order above.
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();
        }

        public Mesh Get()
        {
            return _mesh;
        }

        /// <summary>
        /// Only the reference is dropped; after this, Get returns null.
        /// </summary>
        public void Dispose()
        {
            _mesh = null;
        }
    }
}
