/*
 * Keyframes of MinMaxFloat ranges kept sorted by time: AddValue inserts in order, and Evaluate
 * finds the first key at or after the query time and blends both ends from the key before it.
 */
using System.Collections.Generic;

namespace Fennelia.Utilities
{
    /// <summary>
    /// Ranges placed at points in time; Evaluate interpolates min and max linearly between the
    /// neighbouring points and holds the end values outside them.
    /// </summary>
    public class MinMaxCurve
    {
        private readonly List<KeyValuePair<float, MinMaxFloat>> _keys = new List<KeyValuePair<float, MinMaxFloat>>();

        public void AddValue(MinMaxFloat value, float time)
        {
            int index = 0;
            // Equal times go after existing keys, so at that exact time the first-added key is
            // returned, and the last-added one starts the next segment.
            while (index < _keys.Count && _keys[index].Key <= time)
            {
                index++;
            }

            _keys.Insert(index, new KeyValuePair<float, MinMaxFloat>(time, value));
        }

        public MinMaxFloat Evaluate(float time)
        {
            if (_keys.Count == 0)
            {
                return default;
            }

            if (time <= _keys[0].Key)
            {
                return _keys[0].Value;
            }

            for (int i = 1; i < _keys.Count; i++)
            {
                var next = _keys[i];
                if (time <= next.Key)
                {
                    var previous = _keys[i - 1];
                    float span = next.Key - previous.Key;
                    // A zero span only comes from equal-time keys and jumps to next; keys 0:[0-10]
                    // and 2:[4-20] at time 1 give t 0.5 and [2-15].
                    float t = span <= 0f ? 1f : (time - previous.Key) / span;
                    return new MinMaxFloat(
                        previous.Value.min + (next.Value.min - previous.Value.min) * t,
                        previous.Value.max + (next.Value.max - previous.Value.max) * t);
                }
            }

            return _keys[_keys.Count - 1].Value;
        }
    }
}
