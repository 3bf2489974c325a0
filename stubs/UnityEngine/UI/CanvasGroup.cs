// Stand-in for the game engine's UnityEngine API: group alpha and interactivity for UI (held values).
namespace UnityEngine {
    public sealed class CanvasGroup : Behaviour {
        private float _alpha = 1f;

        public float alpha {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }
}
