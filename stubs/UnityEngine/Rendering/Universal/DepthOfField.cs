// Stand-in for the game engine's UnityEngine API: depth-of-field settings of the universal render pipeline (held values).
namespace UnityEngine.Rendering.Universal {
    public sealed class DepthOfField : VolumeComponent {
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
        public ClampedFloatParameter aperture = new ClampedFloatParameter(5.6f, 1f, 32f);
        public ClampedFloatParameter focalLength = new ClampedFloatParameter(50f, 1f, 300f);
    }
}
