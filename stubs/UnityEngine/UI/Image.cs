// Stand-in for the game engine's UnityEngine API: UI image (holds sprite and fill settings).
namespace UnityEngine.UI {
    public class Image : MaskableGraphic {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public float fillAmount {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public bool preserveAspect { get; set; }

        public override void SetNativeSize() {
            if (m_Sprite != null && rectTransform != null) {
                rectTransform.sizeDelta = m_Sprite.rect.size;
            }
        }
    }
}
