// Stand-in for the game engine's UnityEngine API: a background operation that can be awaited in coroutines.
using System;

namespace UnityEngine {
    /// <summary>
    /// Unity's AsyncOperation also has a priority property, which this stub lacks.
    /// </summary>
    public class AsyncOperation : YieldInstruction {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }

        public float progress { get; private set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed {
            add {
                if (isDone) {
                    value?.Invoke(this);
                } else {
                    _completed += value;
                }
            }
            remove => _completed -= value;
        }

        internal void Complete() {
            if (isDone) {
                return;
            }
            progress = 1f;
            isDone = true;
            Action<AsyncOperation> handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }
    }
}
