using UnityEngine;

namespace Fennelia.Cartography.Sky
{
    /// <summary>
    /// Keeps the current sky colours and blends them towards a target; nothing is drawn.
    /// </summary>
    public class SkyRenderer : ISkyRenderer
    {
        private readonly SkySettings _settings;

        public SkyRenderer(SkySettings settings)
        {
            _settings = settings ?? new SkySettings();
            Top = _settings.DefaultTop;
            Horizon = _settings.DefaultHorizon;
        }

        public Color Top { get; private set; }
        public Color Horizon { get; private set; }
    }
}
