using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// The client's command waiter, the gate of the client's command processor.
    /// </summary>
    public class CommandWaiter : ICommandWaiter, IResponseExecutionGate
    {
        /// <summary>Waits on an async without a timeout end after this many seconds anyway.</summary>
        public const float DefaultAsyncTimeout = 10f;

        private class AsyncWait
        {
            public Async Async;
            public string Reason;
            public float EndTime;
        }

        private readonly List<AsyncWait> _asyncWaits = new List<AsyncWait>();
        private readonly Dictionary<Type, float> _typeDelays = new Dictionary<Type, float>();
        /// <summary>
        /// MinValue means no timed wait is pending, because Time.time is never below it.
        /// </summary>
        private float _waitUntil = float.MinValue;

        public Action OnBeginWait { get; set; }

        public bool IsWaiting
        {
            get
            {
                float now = Time.time;
                // Reading this property also prunes the list: null, completed and timed-out waits
                // are dropped.
                _asyncWaits.RemoveAll(w => w.Async == null || w.Async.IsCompleted || now >= w.EndTime);
                return now < _waitUntil || _asyncWaits.Count > 0;
            }
        }

        public void Wait(float seconds)
        {
            if (seconds <= 0f)
            {
                return;
            }

            // Overlapping waits never shorten each other, because the later end wins. A 2 s wait
            // at 5 s and a 1 s wait at 6 s both end at 7 s.
            _waitUntil = Math.Max(_waitUntil, Time.time + seconds);
            OnBeginWait?.Invoke();
        }

        public void Wait(Async async, string reason)
        {
            Wait(async, reason, DefaultAsyncTimeout);
        }

        public void Wait(Async async, string reason, float timeout)
        {
            if (async == null || async.IsCompleted)
            {
                return;
            }

            // An infinite or MaxValue timeout waits until the async completes, and is not added to
            // Time.time.
            float endTime = timeout >= float.MaxValue || float.IsInfinity(timeout) ? float.MaxValue : Time.time + timeout;
            _asyncWaits.Add(new AsyncWait { Async = async, Reason = reason, EndTime = endTime });
            OnBeginWait?.Invoke();
        }

        public void WaitForType(float seconds, Type responseType)
        {
            if (responseType == null || seconds <= 0f)
            {
                return;
            }

            // Repeated delays for one type keep the longest one, not the sum.
            _typeDelays[responseType] = _typeDelays.TryGetValue(responseType, out float existing) ? Math.Max(existing, seconds) : seconds;
        }

        public bool CanExecute(ICommandResponse response)
        {
            if (IsWaiting)
            {
                return false;
            }

            // The first response of a delayed type uses up the delay. The delay becomes a timed
            // wait, and that response is held back until the wait ends.
            if (response != null && _typeDelays.TryGetValue(response.GetType(), out float delay))
            {
                _typeDelays.Remove(response.GetType());
                Wait(delay);
                return false;
            }

            return true;
        }
    }
}
