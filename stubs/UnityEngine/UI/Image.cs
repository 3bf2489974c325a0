// Stand-in for the game engine's UnityEngine API: UI image (holds sprite and fill settings).
namespace UnityEngine.UI {
    public class Image : MaskableGraphic {
        public enum Type {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Sprite overrideSprite { get; set; }

        public Type type { get; set; }

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public int fillOrigin { get; set; }

        public bool fillClockwise { get; set; } = true;

        public bool fillCenter { get; set; } = true;

        public float fillAmount {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public bool preserveAspect { get; set; }

        public bool useSpriteMesh { get; set; }

        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public override Texture mainTexture => m_Sprite != null ? m_Sprite.texture : null;

        public override void SetNativeSize() {
            if (m_Sprite != null && rectTransform != null) {
                rectTransform.sizeDelta = m_Sprite.rect.size;
            }
        }
    }
}
