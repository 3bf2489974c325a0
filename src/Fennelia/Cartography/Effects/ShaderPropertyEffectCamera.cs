using System;
using UnityEngine;

namespace Fennelia.Cartography.Effects
{
    /// <summary>
    /// Effect camera whose output feeds a global shader property. It keeps its camera, layer,
    /// background colour and texture resolution; nothing is rendered.
    /// </summary>
    public class ShaderPropertyEffectCamera : IEffectCamera, IDisposable
    {
        public enum Quality
        {
            Low = 0,
            Medium = 1,
            High = 2,
            VeryHigh = 3
        }

        private readonly EffectCameraSettings _settings;
        private GameObject _gameObject;

        public ShaderPropertyEffectCamera(EffectCameraSettings settings, string shaderProperty, Quality quality)
        {
            _settings = settings;
            ShaderProperty = shaderProperty;
            _gameObject = new GameObject(shaderProperty);
            Camera = _gameObject.AddComponent<Camera>();
            BackgroundColor = settings.BackgroundColor;
            SetQuality(quality);
        }

        public string ShaderProperty { get; }
        public Camera Camera { get; private set; }
        public int Layer => _settings.Layer;
        public Quality CurrentQuality { get; private set; }

        /// <summary>
        /// Side length of the effect texture in pixels for the current quality.
        /// </summary>
        public int Resolution { get; private set; }

        /// <summary>
        /// Frames the camera has been updated since creation.
        /// </summary>
        public int UpdateCount { get; private set; }

        public Color BackgroundColor { get; set; }

        public void SetQuality(Quality quality)
        {
            CurrentQuality = quality;
            Resolution = Math.Max(1, _settings.BaseResolution) << (int)quality;
        }

        public void Update()
        {
            UpdateCount++;
        }

        public void Dispose()
        {
            if (_gameObject != null)
            {
                UnityEngine.Object.Destroy(_gameObject);
                _gameObject = null;
            }

            Camera = null;
        }
    }
}
