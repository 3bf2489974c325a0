// Stand-in for the game engine's UnityEngine API: legacy UI text (holds its string).
namespace UnityEngine.UI {
    public class Text : MaskableGraphic {
        [SerializeField] private string m_Text = string.Empty;

        public virtual string text {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }
}
