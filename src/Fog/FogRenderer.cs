/*
 * Keeps a per-cell fog byte grid and turns it into a smoothly fading fog texture. Callers write
 * cells through SetFog, Clear or DrawCircle, then call Refresh, which runs a Burst job that
 * expands each cell into four float channels, upscales it when needed and zeroes the padding
 * border. Each Render eases the current channel values toward those targets, uploads them as bytes
 * into a texture and pushes that texture through the process material into the render texture.
 * SetResolution must run first, because it allocates all the native buffers and textures that
 * Dispose releases.
 */
using System;
using System.Linq;
using Fennelia.Collections;
using Unity.Burst;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Unity.Collections; 

namespace Fog
{
	public class FogRenderer : IFogRenderer, IDisposable
	{
		private FogTexture _currentTexture;
		private FogTexture _wantedTexture;

		private FogRenderTexture _renderTexture;
		private FogMesh _mesh;

		private int _width;
		private int _height;
		private readonly Material _processMaterial;

		private readonly int _padding;
		private readonly int _scale;
		private readonly float _fadeSpeed;
		private readonly float3 _offset;

		private FogArea _fogArea;
		private bool _isValid;

		/// <summary>
		/// _bytes holds one value per map cell (width*height), while the float and byte buffers
		/// below hold four channels per scaled pixel (width*scale*height*scale*4).
		/// </summary>
		private NativeArray<byte> _bytes;
		private NativeArray<float> _currentValues;
		private NativeArray<float> _wantedValues;
		private NativeArray<byte> _bytesToDraw;

		private Material[] _materials;

		[BurstCompile]
		private struct CopyJob : IJob
		{
			public FogArea fogArea;
			[ReadOnly]
			public NativeArray<byte> bytes;

			[WriteOnly]
			public NativeArray<float> wantedValues;

			public void Execute()
			{
				int index = 0;
				// Walks the output four floats at a time while index counts source cells; with
				// width 10, index 13 maps to x 3, y 1.
				for (int i = 0; i < wantedValues.Length; i += 4)
				{
					int x = index % fogArea.width;
					int y = index / fogArea.width;
					byte value = fogArea.IsOutsideOfFogArea(x, y) ? (byte)(0) : bytes[index];
					AddByte(i, value, wantedValues);
				
					index++;
				}
			}
		}

		private struct FogArea
		{
			public readonly int width;
			public readonly int height;
			private int _padding;

			public FogArea(int width, int height, int padding)
			{
				this.width = width;
				this.height = height;
				this._padding = padding;
			}

			public bool IsOutsideOfFogArea(int x, int y)
			{
				// Cells within _padding of any edge count as outside; with width 10 and padding 1,
				// only x from 1 to 8 is inside.
				return x < _padding || y < _padding || x >= width - _padding || y >= height - _padding;
			}
		}

		[BurstCompile]
		private struct CopyScaledJob : IJob
		{
			public FogArea fogArea;
			[ReadOnly]
			public NativeArray<byte> bytes;

			[WriteOnly]
			public NativeArray<float> wantedValues;

			public int scale;

			public void Execute()
			{
				// w counts floats per output row: with width 10 and scale 2 it is 80, and x 12 is
				// output pixel 3, which reads source column 1 of source row y/2.
				int w = fogArea.width * scale * 4;
				int h = fogArea.height * scale;

				int index = 0;

				for (int y = 0; y < h; y++)
				{
					int ySearch = y / scale;
					int yOffset = ySearch * fogArea.width;
					for (int x = 0; x < w; x += 4)
					{
						int x2 = x / 4 / scale;
						int i = yOffset + x2;

						byte value = bytes[i];

						if (fogArea.IsOutsideOfFogArea(x2, ySearch))
						{
							value = 0;
						}
						AddByte(index, value, wantedValues);
						index += 4;
					}
				}
			}
		}

		[BurstCompile]
		private struct LerpJob : IJobParallelFor
		{
			[ReadOnly]
			public float _deltaTime;

			[ReadOnly]
			public float fadeSpeed;

			public NativeArray<float> currentValues;
			
			[ReadOnly]
			public NativeArray<float> wantedValues;

			[WriteOnly]
			public NativeArray<byte> bytesToDraw;

			public void Execute(int index)
			{
				float currentValue = currentValues[index];
				float wantedValue = wantedValues[index];

				// The factor is deltaTime*fadeSpeed, so each frame closes a fraction of the
				// remaining gap: at 0.02 s and speed 5, a channel at 0 heading for 255 becomes
				// 25.5 and is drawn as 25, because the byte cast truncates.
				float v = math.lerp(currentValue, wantedValue, _deltaTime * fadeSpeed);
				currentValues[index] = v;
				bytesToDraw[index] = (byte)v;
			}
		}

		public FogRenderer(int scale, float3 offset, Material processMaterial, int padding, float fadeSpeed)
		{
			_scale = scale;
			_offset = offset;
			_processMaterial = processMaterial;
			_padding = padding;
			_fadeSpeed = fadeSpeed;

			if (scale < 0)
			{
				throw new InvalidOperationException("Scale must be larger than zero!");
			}
		}

		public int width => _width;

		public int height => _height;

		public Action OnFogRefreshed { get; set; }

		FogRendererState _state;
		public FogRendererState State { 
			get => _state;
			set => _state = value;
		}

		public void SetResolution(int width, int height)
		{
			if (width <= 0 || height <= 0)
			{
				throw new ArgumentOutOfRangeException("The height and width must be greater than zero!");
			}
			
			// Textures and float buffers use the scaled size, while the mesh, _bytes and the
			// padding test use the unscaled cell grid.
			int w = width * _scale;
			int h = height * _scale;
			_currentTexture = new(w, h);
			_wantedTexture = new(w, h);
			_renderTexture = new FogRenderTexture(w, h, _processMaterial);

			_mesh = new FogMesh(width, height, _offset);

			_bytes = new NativeArray<byte>(width * height, Allocator.Persistent);

			int size = w * h * 4;
			_currentValues = new NativeArray<float>(size, Allocator.Persistent);
			_wantedValues = new NativeArray<float>(size, Allocator.Persistent);
			_bytesToDraw = new NativeArray<byte>(size, Allocator.Persistent);

			_width = width;
			_height = height;

			_fogArea = new FogArea(_width, _height, _padding);
			// _isValid is set only after every buffer exists, because Refresh, SetFog and GetFog
			// return early while it is false.
			_isValid = true;
			
			Refresh();
		}

		public void Refresh()
		{
			if (!_isValid)
			{
				return;
			}

			// Each job is completed at once, so _wantedValues is fully written before
			// OnFogRefreshed is invoked.
			if (_scale == 1)
			{
				CopyJob job = new()
				{
					fogArea = _fogArea,
					bytes = _bytes,
					wantedValues = _wantedValues
				};
				JobHandle handle = job.Schedule();
				handle.Complete();
			}
			else
			{
				CopyScaledJob job = new()
				{
					scale = _scale,
					fogArea = _fogArea,
					bytes = _bytes,
					wantedValues = _wantedValues
				};
				JobHandle handle = job.Schedule();
				handle.Complete();
			}
			OnFogRefreshed.SafeInvoke();
		}

		public void Render()
		{
			LerpJob lerpJob = new()
			{
				_deltaTime = Time.smoothDeltaTime,
				fadeSpeed = _fadeSpeed,
				currentValues = _currentValues,
				wantedValues = _wantedValues,
				bytesToDraw = _bytesToDraw
			};
			// Runs over every channel in parallel, in batches of 64; the resulting bytes are then
			// uploaded and blitted in that order.
			JobHandle handle = lerpJob.Schedule(_bytesToDraw.Length, 64);
			handle.Complete();

			_wantedTexture.LoadBytes(_bytesToDraw);

			_renderTexture.ApplyTexture(_wantedTexture.Get());
		}

		public void Clear()
		{
			// Clear and the array overload of SetFog change only _bytes; the fading target moves
			// on the next Refresh.
			for (int i = 0; i < _bytes.Length; i++)
			{
				_bytes[i] = 0;
			}
		}

		public void SetFog(byte[] explorationBytes)
		{
			for (var i = 0; i < explorationBytes.Length; i++)
			{
				var value = explorationBytes[i];
				_bytes[i] = value;
			}
		}

		public void SetFog(int x, int y, byte value)
		{
			if (!_isValid)
			{
				return;
			}

			// Padding cells are stored as 0 whatever value is passed.
			if (_fogArea.IsOutsideOfFogArea(x, y))
			{
				value = 0;
			}

			_bytes[y * _width + x] = value;
		}

		public void SetFog(int x, int y, int radius, byte value)
		{
			DrawCircle(x, y, radius, value);
		}

		public byte GetFog(int x, int y)
		{
			if (!_isValid)
			{
				return 0;
			}

			// ShowEverything reports 255 for every cell, padding included, before the padding
			// check.
			if (_state == FogRendererState.ShowEverything)
			{
				return 255;
			}
			
			if (_fogArea.IsOutsideOfFogArea(x, y))
			{
				return 0;
			}

			return _bytes[y * _width + x];
		}

		public Mesh Mesh => _mesh.Get();

		public Material[] Materials => _materials;

		public RenderTexture RenderTexture => _renderTexture.Get();

		public void Dispose()
		{
			_currentTexture.Dispose();
			_wantedTexture.Dispose();
			_renderTexture.Dispose();
			_mesh.Dispose();
			_currentValues.Dispose();
			_wantedValues.Dispose();
			_bytesToDraw.Dispose();
			_bytes.Dispose();
		}

		private static void AddByte(int i, byte b, NativeArray<float> array)
		{
			
			// Maps each cell value to RGBA: 255 gives (255,0,0,0), 128 gives (255,0,255,0), and
			// any other value gives (255,255,255,0).
			if(b == byte.MaxValue)
			{
				array[i++] = byte.MaxValue;
				array[i++] = 0;
				array[i++] = 0;
				array[i] = 0;
			}
			else if(b == 128)
			{
				array[i++] = byte.MaxValue;
				array[i++] = 0;
				array[i++] = byte.MaxValue;
				array[i] = 0;
			}
			else
			{
				array[i++] = byte.MaxValue;
				array[i++] = byte.MaxValue;
				array[i++] = byte.MaxValue;
				array[i] = 0;
			}
		}

		private void DrawCircle(int pX, int pY, int radius, byte value)
		{
			// The box is clamped to the grid so that off-map centres stay in range; padding cells
			// are written too, but the copy jobs and GetFog still treat them as 0.
			int minY = Math.Max(0, pY - radius);
			int maxY = Math.Min(_height - 1, pY + radius);

			int minX = Math.Max(0, pX - radius);
			int maxX = Math.Min(_width - 1, pX + radius);

			int r = radius * radius;

			for (int y = minY; y <= maxY; y++)
			{
				for (int x = minX; x <= maxX; x++)
				{
					// Squared distances avoid a square root: for radius 2 around (5,5), cell (7,5)
					// at distance 4 is filled, while (7,6) at distance 5 is skipped.
					if (((x - pX) * (x - pX) + (y - pY) * (y - pY)) > r)
					{
						continue;
					}
					_bytes[GetIndex(x, y)] = value;
				}
			}
		}

		private int GetIndex(int x, int y)
		{
			return y * _width + x;
		}
	}
}
