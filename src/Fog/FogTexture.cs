/*
 * Wraps an RGBA32 texture without mipmaps that FogRenderer refills from raw bytes whenever Render
 * runs.
 */
using System;
using Unity.Collections;
using UnityEngine;

namespace Fog
{
	internal class FogTexture : IDisposable
	{
		private Texture2D _texture;

		public FogTexture(int width, int height)
		{
			_texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			_texture.filterMode = FilterMode.Bilinear;
		}

		public void LoadBytes(NativeArray<byte> bytes)
		{
			// Empty input is skipped; otherwise the bytes, four per pixel, replace the pixel data
			// and Apply uploads them to the GPU.
			if (bytes.Length > 0)
			{
				_texture.LoadRawTextureData(bytes);
				_texture.Apply();
			}
		}

		public Texture Get()
		{
			return _texture;
		}

		public void Dispose()
		{
			if (_texture != null)
			{
				UnityEngine.Object.Destroy(_texture);
			}
		}
	}
}
