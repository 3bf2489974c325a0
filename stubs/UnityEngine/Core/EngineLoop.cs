// Stand-in for the game engine's UnityEngine API: the frame loop. A host calls Tick to run Start/Update/LateUpdate,
// coroutines, delayed Invokes, deferred Destroys and the per-frame callbacks other stand-ins register with RunNextFrame.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.Internal;

namespace UnityEngine {
    public static class EngineLoop {
        private sealed class PendingInvoke {
            public MonoBehaviour Target;
            public string Method;
            public float Time;
            public float RepeatRate;
        }

        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> _pendingDestroys = new List<(Object, float)>();
        private static readonly List<PendingInvoke> _invokes = new List<PendingInvoke>();
        private static readonly object _frameActionsLock = new object();
        private static List<Action> _frameActions = new List<Action>();
        private static volatile bool _hasTicked;

        // The engine's main-thread context, current while a frame runs: a continuation posted to it from any thread
        // runs in the next Tick's Update phase.
        public static readonly SynchronizationContext MainThreadContext = new FrameContext();

        private sealed class FrameContext : SynchronizationContext {
            public override void Post(SendOrPostCallback callback, object state) => RunNextFrame(() => callback(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        // True once anything in this process has called Tick.
        public static bool HasTicked => _hasTicked;

        // Runs the action once, in the next Tick's Update phase, on the thread that calls Tick. Any thread may call this;
        // an action added while the callbacks run waits for the Tick after.
        public static void RunNextFrame(Action action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }
            lock (_frameActionsLock) {
                _frameActions.Add(action);
            }
        }

        internal static void Register(MonoBehaviour behaviour) {
            _behaviours.Add(behaviour);
        }

        internal static void Unregister(MonoBehaviour behaviour) {
            _behaviours.Remove(behaviour);
        }

        internal static void ScheduleDestroy(Object obj, float delay) {
            _pendingDestroys.Add((obj, Time.time + delay));
        }

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float delay, float repeatRate) {
            _invokes.Add(new PendingInvoke { Target = target, Method = method, Time = Time.time + delay, RepeatRate = repeatRate });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method) {
            _invokes.RemoveAll(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));
        }

        // Runs one frame of deltaTime seconds (unscaled).
        public static void Tick(float deltaTime) {
            _hasTicked = true;
            // Time moves forward only by the deltaTime the host passes to Tick. The engine's own
            // player loop measures each frame's length itself, so here a frame's length is
            // whatever the caller chooses.
            Time.Advance(deltaTime);
            MonoBehaviour[] snapshot = _behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot) {
                if (b.isActiveAndEnabled && !b._startCalled) {
                    b._startCalled = true;
                    MessageDispatcher.Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in snapshot) {
                if (b.isActiveAndEnabled && b._startCalled) {
                    MessageDispatcher.Send(b, "Update");
                }
            }
            RunFrameActions();
            RunInvokes();
            foreach (MonoBehaviour b in snapshot) {
                if (b._coroutines.Count > 0 && !b._destroyed) {
                    foreach (Coroutine c in b._coroutines.ToArray()) {
                        c.Step();
                    }
                }
            }
            foreach (MonoBehaviour b in snapshot) {
                if (b.isActiveAndEnabled && b._startCalled) {
                    MessageDispatcher.Send(b, "LateUpdate");
                }
            }
            Canvas.RaiseWillRenderCanvases();
            FlushDestroys();
        }

        // Destroys every object whose Destroy delay has elapsed.
        public static void FlushDestroys() {
            if (_pendingDestroys.Count == 0) {
                return;
            }
            var due = new List<Object>();
            for (int i = _pendingDestroys.Count - 1; i >= 0; i--) {
                if (_pendingDestroys[i].time <= Time.time) {
                    due.Add(_pendingDestroys[i].obj);
                    _pendingDestroys.RemoveAt(i);
                }
            }
            for (int i = due.Count - 1; i >= 0; i--) {
                due[i].DestroyNow();
            }
        }

        private static void RunFrameActions() {
            List<Action> due;
            lock (_frameActionsLock) {
                if (_frameActions.Count == 0) {
                    return;
                }
                due = _frameActions;
                _frameActions = new List<Action>();
            }
            foreach (Action action in due) {
                try {
                    action();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private static void RunInvokes() {
            foreach (PendingInvoke invoke in _invokes.ToArray()) {
                if (invoke.Time > Time.time) {
                    continue;
                }
                if (invoke.Target._destroyed) {
                    _invokes.Remove(invoke);
                    continue;
                }
                if (invoke.RepeatRate > 0f) {
                    invoke.Time += invoke.RepeatRate;
                } else {
                    _invokes.Remove(invoke);
                }
                if (invoke.Target.isActiveAndEnabled || invoke.RepeatRate <= 0f) {
                    MessageDispatcher.Call(invoke.Target, invoke.Method, null, false);
                }
            }
        }
    }
}
