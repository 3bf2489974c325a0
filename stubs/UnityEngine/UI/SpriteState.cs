// Stand-in for the game engine's UnityEngine API: sprites a selectable swaps between.
using System;

namespace UnityEngine.UI {
    [Serializable]
    public struct SpriteState : IEquatable<SpriteState> {
        [SerializeField] private Sprite m_HighlightedSprite;
        [SerializeField] private Sprite m_PressedSprite;
        [SerializeField] private Sprite m_SelectedSprite;
        [SerializeField] private Sprite m_DisabledSprite;

        public Sprite highlightedSprite {
            get => m_HighlightedSprite;
            set => m_HighlightedSprite = value;
        }

        public Sprite pressedSprite {
            get => m_PressedSprite;
            set => m_PressedSprite = value;
        }

        public Sprite selectedSprite {
            get => m_SelectedSprite;
            set => m_SelectedSprite = value;
        }

        public Sprite disabledSprite {
            get => m_DisabledSprite;
            set => m_DisabledSprite = value;
        }

        public bool Equals(SpriteState other) =>
            highlightedSprite == other.highlightedSprite && pressedSprite == other.pressedSprite && selectedSprite == other.selectedSprite && disabledSprite == other.disabledSprite;
    }
}
