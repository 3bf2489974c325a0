// Stand-in for the game engine's UnityEngine API: depth-of-field settings of the universal render pipeline (held values).
namespace UnityEngine.Rendering.Universal {
    public sealed class DepthOfField : VolumeComponent {
        public DepthOfFieldModeParameter mode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
        public ClampedFloatParameter aperture = new ClampedFloatParameter(5.6f, 1f, 32f);
        public ClampedFloatParameter focalLength = new ClampedFloatParameter(50f, 1f, 300f);
        public MinFloatParameter gaussianStart = new MinFloatParameter(10f, 0f);
        public MinFloatParameter gaussianEnd = new MinFloatParameter(30f, 0f);

        public bool IsActive() => mode.value != DepthOfFieldMode.Off;
    }

    public enum DepthOfFieldMode {
        Off = 0,
        Gaussian = 1,
        Bokeh = 2
    }

    [System.Serializable]
    public sealed class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode> {
        public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState) {
        }
    }
}
