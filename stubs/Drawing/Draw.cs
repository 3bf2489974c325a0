// Stand-in for the outside debug-drawing package (namespace Drawing): the in-game command builder
// keeps the shapes it is asked for during the frame and draws nothing.
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Drawing
{
    public static class Draw
    {
        public static readonly CommandBuilder ingame = new CommandBuilder();
    }

    public class CommandBuilder
    {
        public struct Plane
        {
            public float3 Center;
            public float3 Normal;
            public float2 Size;
            public Color Color;
            public float LineWidth;
        }

        private readonly Stack<float> _lineWidths = new Stack<float>();

        public List<Plane> Planes { get; } = new List<Plane>();

        public float LineWidth => _lineWidths.Count > 0 ? _lineWidths.Peek() : 1f;

        public Scope WithLineWidth(float width)
        {
            _lineWidths.Push(width);
            return new Scope(() => _lineWidths.Pop());
        }

        public void WirePlane(float3 center, float3 normal, float2 size, Color color)
        {
            Planes.Add(new Plane { Center = center, Normal = normal, Size = size, Color = color, LineWidth = LineWidth });
        }

        public readonly struct Scope : IDisposable
        {
            private readonly Action _end;

            public Scope(Action end)
            {
                _end = end;
            }

            public void Dispose()
            {
                _end?.Invoke();
            }
        }
    }
}
