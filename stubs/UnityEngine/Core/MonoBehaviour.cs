// Stand-in for the game engine's UnityEngine API: scripted behaviour with coroutines and delayed calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        internal bool _startCalled;
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public MonoBehaviour() {
            EngineLoop.Register(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) {
                throw new NullReferenceException("routine is null");
            }
            // This also refuses a disabled component on an active object; Unity requires only that
            // the object be active.
            if (!isActiveAndEnabled) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            _coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine == null) {
                return;
            }
            routine.Stop();
            _coroutines.Remove(routine);
        }

        public void StopAllCoroutines() {
            foreach (Coroutine c in _coroutines.ToArray()) {
                c.Stop();
            }
            _coroutines.Clear();
        }

        public void Invoke(string methodName, float time) {
            EngineLoop.ScheduleInvoke(this, methodName, time, -1f);
        }

        public void CancelInvoke() {
            EngineLoop.CancelInvokes(this, null);
        }

        internal override void OnBehaviourDisabled() {
            // Coroutines stop when the object is deactivated, not when only the component is disabled.
            if ((object)gameObject == null || !gameObject.activeInHierarchy || _destroyPending) {
                StopAllCoroutines();
            }
        }

        internal override void OnActivationChanged(bool active) {
            base.OnActivationChanged(active);
            if (!active) {
                StopAllCoroutines();
            }
        }

        internal override void OnBeforeDestroy() {
            StopAllCoroutines();
            EngineLoop.CancelInvokes(this, null);
            base.OnBeforeDestroy();
            EngineLoop.Unregister(this);
        }
    }
}
