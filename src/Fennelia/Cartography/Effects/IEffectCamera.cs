using UnityEngine;

namespace Fennelia.Cartography.Effects
{
    /// <summary>
    /// A camera that other systems draw into, with the layer it renders.
    /// </summary>
    public interface IEffectCamera
    {
        Camera Camera { get; }
        int Layer { get; }
    }
}
