// Stand-in for the game engine's UnityEngine API: padding on four sides.
using System;

namespace UnityEngine {
    /// <summary>
    /// Unity's RectOffset also offers horizontal and vertical sums (left plus right, top plus
    /// bottom); this stub lacks them.
    /// </summary>
    [Serializable]
    public class RectOffset {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public RectOffset() {
        }

        public RectOffset(int left, int right, int top, int bottom) {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left {
            get => m_Left;
            set => m_Left = value;
        }

        public int right {
            get => m_Right;
            set => m_Right = value;
        }

        public int top {
            get => m_Top;
            set => m_Top = value;
        }

        public int bottom {
            get => m_Bottom;
            set => m_Bottom = value;
        }

        public override string ToString() => "RectOffset (l:" + m_Left + " r:" + m_Right + " t:" + m_Top + " b:" + m_Bottom + ")";
    }
}
