/*
 * Contract for a disposable fog renderer over a width-by-height grid of byte values. Values can be
 * set in bulk, per cell or within a radius, and read back per cell. It exposes refresh and render
 * calls, a refresh callback, and the mesh, materials and render texture used for drawing.
 */
using System;
using UnityEngine;

namespace Fog
{
    public interface IFogRenderer : IDisposable
    {
        int width { get; }
        int height { get; }
        Action OnFogRefreshed { get; set; }
    
        void SetResolution(int width, int height);
        void Clear();
        void Refresh();
        void Render();
        void SetFog(byte[] explorationBytes);
        void SetFog(int x, int y, byte value);
        void SetFog(int x, int y, int radius, byte value);
        byte GetFog(int x, int y);
        
        Mesh Mesh { get; }
        Material[] Materials { get; }
        RenderTexture RenderTexture { get; }
        FogRendererState State { get; set; }
    }
}
