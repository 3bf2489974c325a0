/*
 * Owns a bilinear render texture whose size is fixed at construction, and fills it by running a
 * source texture through a material.
 */
using System;
using UnityEngine;

namespace Fog
{
	internal class FogRenderTexture : IDisposable
	{
		private RenderTexture _renderTexture;
		private Material _material;
		private readonly int _width;
		private readonly int _height;

		public FogRenderTexture(int width, int height, Material material)
		{
			_width = width;
			_height = height;
			_renderTexture = new RenderTexture(_width, _height, 32);
			_renderTexture.filterMode = FilterMode.Bilinear;

			_material = material;
		}
		
		public void ApplyTexture(Texture texture)
		{
			// Two temporaries let the material run three passes in sequence, each pass reading the
			// previous result; only the final pass writes to the owned texture, and both
			// temporaries are released before the method returns.
			RenderTexture rt = RenderTexture.GetTemporary(_width, _height, 32);
			RenderTexture rt2 = RenderTexture.GetTemporary(_width, _height, 32);

			Graphics.Blit(texture, rt, _material);
			Graphics.Blit(rt, rt2, _material);
			Graphics.Blit(rt2, _renderTexture, _material);
			
			RenderTexture.ReleaseTemporary(rt);
			RenderTexture.ReleaseTemporary(rt2);
		}

		public RenderTexture Get()
		{
			return _renderTexture;
		}

		public void Dispose()
		{
			if (_renderTexture != null)
			{
				_renderTexture.Release();
				UnityEngine.Object.Destroy(_renderTexture);
			}
		}
	}
}
