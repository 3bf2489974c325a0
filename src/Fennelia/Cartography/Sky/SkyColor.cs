using System;
using UnityEngine;

namespace Fennelia.Cartography.Sky
{
    [Serializable]
    public class SkyColor : ISkyColor
    {
        [SerializeField] private Color _top = Color.white;
        [SerializeField] private Color _horizon = Color.white;

        public Color Top => _top;
        public Color Horizon => _horizon;
    }
}
