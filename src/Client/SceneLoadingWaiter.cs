/*
 * Tracks the pending Asyncs of a scene load, each with its message, and runs queued callbacks once
 * none remain. WaitFor adds an entry and removes it when its Async completes, and Wait queues a
 * callback that fires at once if nothing is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Counts the waits of a scene's loading and calls back those waiting for all of them once
    /// the last one completes.
    /// </summary>
    public class SceneLoadingWaiter : ISceneLoadingWaiter
    {
        private readonly List<(Async async, string message)> _active = new List<(Async, string)>();
        private readonly List<Action> _onDone = new List<Action>();

        public int ActiveAsyncs => _active.Count;

        public void WaitFor(Async async, string message)
        {
            // Null or already completed Asyncs are never tracked, so they cannot hold up the
            // callbacks.
            if (async == null || async.IsCompleted)
            {
                return;
            }
            var entry = (async, message ?? string.Empty);
            _active.Add(entry);
            async.Wait(() =>
            {
                _active.Remove(entry);
                NotifyIfDone();
            });
        }

        public void Wait(Action onDone)
        {
            if (onDone == null)
            {
                return;
            }
            _onDone.Add(onDone);
            NotifyIfDone();
        }

        public string[] GetLoadingMessages() => _active.Select(a => a.message).ToArray();

        private void NotifyIfDone()
        {
            if (_active.Count > 0)
            {
                return;
            }
            // The callbacks are copied and the list is cleared before any of them runs. A callback
            // that calls Wait again is then run by that call's own check instead of altering this
            // loop.
            var callbacks = _onDone.ToArray();
            _onDone.Clear();
            foreach (var callback in callbacks)
            {
                callback();
            }
        }
    }
}
