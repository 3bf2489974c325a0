/*
 * Turns per-frame zoom deltas into a position in 0..1 that comes to rest on one of a sorted set of
 * snap values. While input arrives, GetValue moves the position by the average of recent deltas
 * plus an inertia term. It also picks the snap value that bounds the new position in the input's
 * direction. Without input, it moves toward that snap and lands exactly on it once within 0.001.
 * SetSnapValues must be called before GetValue, and ClearDelta stops all motion at a given
 * position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    // Snaps camera between set values instead of free roaming
    public class ZoomSnap
    {
        /// <summary>
        /// Holds at most the last four deltas, zero deltas included. After input stops, the average
        /// decays toward zero over four calls.
        /// </summary>
        readonly Queue<float> _deltaQueue = new Queue<float>();

        /// <summary>
        /// Snap values are sorted ascending, so the interval search in GetValue can walk adjacent
        /// pairs.
        /// </summary>
        public void SetSnapValues(IEnumerable<float> snapValues, float defaultSnap)
        {
            _snapValues = snapValues.OrderBy(x => x).ToArray();
            _nextSnap = defaultSnap;
            _currentPosition = _nextSnap;
        }

        public void ClearDelta(float currentPosition)
        {
            _currentPosition = currentPosition;
            _snapVelocity = 0f;
            _currentVelocity = 0f;
            _nextSnap = _currentPosition;
            _deltaQueue.Clear();
        }

        public float GetValue(float delta)
        {
            _currentVelocity = Mathf.Lerp(_currentVelocity, 0f, Time.deltaTime * 10f);
            _deltaQueue.Enqueue(delta);
            if (_deltaQueue.Count > 4)
            {
                _deltaQueue.Dequeue();
            }
            _smoothDelta = _deltaQueue.Average();

            if (Mathf.Abs(delta) > 0f)
            {
                // The compound assignment moves _currentPosition as well, so newPosition is the
                // already-updated position.
                var newPosition = _currentPosition += _smoothDelta;
                for (int i = 0; i < _snapValues.Length-1; i++)
                {
                    float currentValue = _snapValues[i];
                    float nextValue = _snapValues[i + 1];
                    if (newPosition >= currentValue && newPosition <= nextValue)
                    {
                        // Example: with snaps 0, 0.5 and 1 and the position at 0.3, a negative
                        // delta targets 0 and a positive delta targets 0.5. A position outside
                        // every interval keeps the previous target.
                        _nextSnap = delta < 0f ? currentValue : nextValue;
                        break;
                    }
                }

                var prevVelocity = _currentVelocity;
                _currentVelocity += _smoothDelta;
                var inertia = _currentVelocity + (prevVelocity - _currentVelocity) / 2;
                _currentPosition += inertia;
            }
            else
            {
                var dir = _nextSnap - _currentPosition;
                // The speed is proportional to the remaining distance, with its magnitude raised
                // to at least 0.001. For example, a gap of 0.4 at dt 0.016 gives 0.0128 per call.
                _snapVelocity = dir * Time.deltaTime * 2f;
                if(_snapVelocity > 0)
                {
                    _snapVelocity = Mathf.Max(_minSnapSpeed, _snapVelocity);
                }
                if(_snapVelocity < 0)
                {
                    _snapVelocity = Mathf.Min(-_minSnapSpeed, _snapVelocity);
                }
                if (Mathf.Abs(dir) > _minSnapSpeed)
                {
                    var prevVelocity = _currentVelocity;
                    // Whichever is larger in magnitude wins: the decaying average of recent input
                    // or the snap speed. Lingering input momentum therefore carries on until the
                    // pull toward the snap is stronger.
                    _currentVelocity = Mathf.Abs(_smoothDelta) > Mathf.Abs(_snapVelocity) ? _smoothDelta : _snapVelocity;
                    var inertia = _currentVelocity + (prevVelocity - _currentVelocity) / 2;
                    _currentPosition += inertia;
                }
                else
                {
                    _currentPosition = _nextSnap;
                }
            }

            // The position is clamped after every step, so inertia cannot carry it outside 0..1.
            _currentPosition = Mathf.Clamp01(_currentPosition);

            return _currentPosition;
        }

        const float _minSnapSpeed = 0.001f;
        const float _snapSpeedMod = 2f;

        float[] _snapValues;

        float _currentPosition;
        float _snapVelocity;
        float _currentVelocity;
        float _nextSnap;
        float _smoothDelta;
    }
}
