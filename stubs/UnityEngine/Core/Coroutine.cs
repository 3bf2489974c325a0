// Stand-in for the game engine's UnityEngine API: a running coroutine, stepped by the engine loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class Coroutine : YieldInstruction {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private float _waitUntilTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            _owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal IEnumerator Routine { get; }

        internal bool IsDone { get; private set; }

        internal void Stop() {
            IsDone = true;
            _stack.Clear();
        }

        // Advances the coroutine as far as it can go this frame.
        internal void Step() {
            while (!IsDone) {
                if (!IsWaitOver()) {
                    return;
                }
                _waitingOn = null;
                if (_stack.Count == 0) {
                    Finish();
                    return;
                }
                IEnumerator top = _stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                // The step may have stopped its own coroutine (its object despawned or destroyed).
                if (IsDone) {
                    return;
                }
                if (!moved) {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                switch (current) {
                    case null:
                        _waitingOn = NextFrame;
                        _frameWaited = Time.frameCount;
                        return;
                    case WaitForSeconds wait:
                        _waitingOn = wait;
                        _waitUntilTime = Time.time + wait.Seconds;
                        return;
                    case Coroutine other:
                        _waitingOn = other;
                        if (other.IsDone) {
                            continue;
                        }
                        return;
                    case CustomYieldInstruction custom:
                        _waitingOn = custom;
                        if (!custom.keepWaiting) {
                            continue;
                        }
                        return;
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case AsyncOperation op:
                        _waitingOn = op;
                        if (op.isDone) {
                            continue;
                        }
                        return;
                    // Unity resumes a WaitForEndOfFrame at the end of the current frame; any
                    // yielded value without a case above waits for the next frame instead.
                    default:
                        _waitingOn = NextFrame;
                        _frameWaited = Time.frameCount;
                        return;
                }
            }
        }

        private static readonly object NextFrame = new object();
        private int _frameWaited = -1;

        private bool IsWaitOver() {
            switch (_waitingOn) {
                case null:
                    return true;
                case WaitForSeconds _:
                    return Time.time >= _waitUntilTime;
                case Coroutine other:
                    return other.IsDone;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > _frameWaited;
            }
        }

        private void Finish() {
            IsDone = true;
            _owner?._coroutines.Remove(this);
        }
    }
}
