/*
 * Decides which of a set of grid points a gamepad stick moves the selection to. Callers fill
 * Rects, optionally set Selected or StartPosition or call TrySelect, then call Tick each frame
 * with the stick vector. Tick asks FindGoodPoint for the nearest point inside a cone around the
 * stick direction, falling back to a wider cone, and applies a move on the first push, at once on
 * reversal, and repeatedly while held according to the repeat settings. A set StartPosition is
 * used as the origin instead of Selected and is cleared whenever a selection is made; the hold
 * timer and last applied input carry over between frames until ClearInput or a release resets
 * them.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    public class GamepadNavigatePoints
    {
        /// <summary>
        /// Index into Rects, or negative for none; Tick turns a negative value into the first point
        /// on any push.
        /// </summary>
        public int Selected { get; set; }
        public float AngleSpan { get; set; }
        public float FallbackAngleSpan { get; set; }
        public List<Rect> Rects { get; }
        /// <summary>
        /// When set, serves as the origin for the next move and as the position SelectedAsVecInt2
        /// reports.
        /// </summary>
        public float2? StartPosition { get; set; } = null;
        public GamepadNavigatePoints(LinearRepeatSettings reapetSettings, int capacity, float angleSpan = 30f,
            float? fallbackAngleSpan = null)
        {
            Rects = new List<Rect>(capacity);
            AngleSpan = angleSpan;
            // Without an explicit fallback the wider cone is twice the main one, e.g. 30 gives 60.
            FallbackAngleSpan = fallbackAngleSpan ?? (angleSpan * 2f);
            _repeatSettings = reapetSettings;
        }

        public void ClearInput()
        {
            _holdTimer = 0f;
            _previousUsedInput = 0f;
        }

        public void AddPoints(List<int2> points)
        {
            for (var i = 0; i < points.Count; i++)
            {
                Rects.Add(new Rect(points[i]));
            }
        }
        public void AddPoints(List<Vector2Int> points)
        {
            for (var i = 0; i < points.Count; i++)
            {
                Rects.Add(new Rect(points[i]));
            }
        }

        public Vector2Int SelectedAsVecInt2()
        {
            // StartPosition wins over Selected; a selection outside Rects reports (-1, -1).
            if (StartPosition != null)
            {
                var sp = StartPosition.Value;
                return new Vector2Int(Mathf.RoundToInt(sp.x), Mathf.RoundToInt(sp.y));
            }
            else if (Selected >= 0 && Rects.Count > Selected)
            {
                var min = Rects[Selected].min;
                return new Vector2Int(Mathf.RoundToInt(min.x), Mathf.RoundToInt(min.y));
            }
            else
            {
                return new Vector2Int(-1, -1);
            }
        }
        
        /// <summary>
        /// Compares against the rounded min corner of each rect and returns the first match, or -1.
        /// </summary>
        public int IndexOfRectAtTilePos(Vector2Int tilePos)
        {
            for (int i = 0; i < Rects.Count; i++)
            {
                var min = Rects[i].min;
                if (tilePos == new Vector2Int(Mathf.RoundToInt(min.x), Mathf.RoundToInt(min.y)))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool TrySelect(Vector2Int tilePos)
        {
            var index = IndexOfRectAtTilePos(tilePos);
            if (index != -1)
            {
                Selected = index;
                StartPosition = null;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns true only on a frame where the selection actually changed.
        /// </summary>
        public bool Tick(float2 input)
        {
            if (Rects.Count == 0)
            {
                return false;
            }
            // If neither stick axis reaches the dead zone the hold is released, so the next push
            // counts as a fresh first press.
            if (!math.any(math.abs(input) >= _repeatSettings.Deadzone))
            {
                _holdTimer = 0f;
                _previousUsedInput = 0f;
                return false;
            }
            int newSelected;
            if (StartPosition != null)
            {
                newSelected = FindGoodPoint(Rects, Selected, AngleSpan * 0.5f, FallbackAngleSpan * 0.5f, input, StartPosition);
                if (newSelected < 0)
                {
                    // Nothing found from the start position keeps the current state.
                    newSelected = Selected;
                }
            }
            else if (Selected < 0)
            {
                // With no origin at all, any push selects the first point.
                newSelected = 0;
            }
            else
            {
                newSelected = FindGoodPoint(Rects, Selected, AngleSpan * 0.5f, FallbackAngleSpan * 0.5f, input);
            }

            var hasChanged = newSelected != Selected;
            var use = false;

            // Negative when the stick now points away from the last applied direction.
            var d = math.dot(input, _previousUsedInput);
            // A zero timer means nothing has been applied since release: a push with somewhere to
            // go moves at once, and a push with nowhere to go returns without starting the timer.
            if (_holdTimer == 0f)
            {
                if (!hasChanged)
                {
                    return false;
                }
                use = true;
            }
            else if (d < 0f)
            {
                // Reversing while held moves at once and restarts the repeat delay.
                use = true;
                _holdTimer = 0f;
            }

            var prevHoldTimer = _holdTimer;
            _holdTimer += Time.deltaTime;

            // A repeat fires when the time past the delay wraps past a multiple of RepeatTiming.
            // With delay 0.5 and timing 0.1, a step from 0.58 to 0.61 gives prev 0.08 and cur
            // 0.01, so cur < prev and the move applies.
            if (_holdTimer >= _repeatSettings.RepeatStartDelay)
            {
                var prev = Mathf.Repeat(prevHoldTimer - _repeatSettings.RepeatStartDelay, _repeatSettings.RepeatTiming);
                var cur = Mathf.Repeat(_holdTimer - _repeatSettings.RepeatStartDelay, _repeatSettings.RepeatTiming);
                if (cur < prev && hasChanged)
                {
                    use = true;
                }
            }

            // Storing the applied input is what lets a later reversal be detected through the dot
            // product.
            if (use && hasChanged)
            {
                _previousUsedInput = input;
                Selected = newSelected;
                StartPosition = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest rect, by squared distance from its center to the origin, whose
        /// corners span the main cone around input; failing that, the nearest in the fallback cone;
        /// failing that, the starting index, which is -1 when starting from forcePos.
        /// </summary>
        static int FindGoodPoint(List<Rect> rects, int selected, float halfAngle, 
            float halfFallbackAngle, float2 input, float2? forcePos = null)
        {
            var count = rects.Count;
            float2 pos;
            var currSelectedIndex = -1;
            if (forcePos != null)
            {
                currSelectedIndex = -1;
                // Setting selected to -1 stops the loop below from skipping any rect when the
                // origin is a free position.
                selected = -1;
                pos = forcePos.Value;
            }
            else if (selected < 0 || count <= selected)
            {
                return -1;
            }
            else
            {
                pos = rects[selected].center;
                currSelectedIndex = selected;
            }
            var minDistance = float.PositiveInfinity;
            
            var firstFallback = currSelectedIndex;
            var firstFallbackDistance = minDistance;
            var anyInRange = false;
            for (var i = 0; i < count; i++)
            {
                if (i == selected)
                {
                    continue;
                }
                var rect = rects[i];
                // Both corners are measured so the two corners' angle spans can be merged for
                // rects larger than a point.
                var delta = rect.min - pos;
                var deltaMax = rect.max - pos;
                
                // Rects with either corner behind the origin, relative to the stick direction, are
                // skipped.
                if (math.dot(delta, input) < 0f || math.dot(deltaMax, input) < 0f)
                {
                    continue;
                }
                // Each span contains zero when input lies inside the cone around that corner's
                // direction; main and fallback spans differ only in half angle.
                GetAngRange(out var angRange, delta, input, halfAngle);
                GetAngRange(out var angRangeMax, deltaMax, input, halfAngle);

                GetAngRange(out var angRangeFallback, delta, input, halfFallbackAngle);
                GetAngRange(out var angRangeFallbackMax, deltaMax, input, halfFallbackAngle);

                // Runs from the lower bound of one corner to the upper bound of the other, so the
                // rect counts if zero falls anywhere in between.
                var minAngFull = math.float2(math.min(angRange.x, angRangeMax.x), math.max(angRange.y, angRangeMax.y));
                var minAngFallback = math.float2(math.min(angRangeFallback.x, angRangeFallbackMax.x), math.max(angRangeFallback.y, angRangeFallbackMax.y));

                var distance = math.lengthsq(rect.center - pos);
                // Inside the main cone; only the closest such rect is kept.
                if (minAngFull.x <= 0 && 0 <= minAngFull.y)
                {
                    //within angular range
                    if (distance < minDistance)
                    {
                        currSelectedIndex = i;
                        minDistance = distance;
                        anyInRange = true;
                    }
                }
                else if (minAngFallback.x <= 0 && 0 <= minAngFallback.y && distance < firstFallbackDistance)
                {
                    // Checked only when the rect misses the main cone; the closest fallback is
                    // tracked separately and used only if no rect hit the main cone.
                    firstFallback = i;
                    firstFallbackDistance = distance;
                }
            }

            if (!anyInRange)
            {
                currSelectedIndex = firstFallback;
            }
            return currSelectedIndex;
        }

        /// <summary>
        /// Rotates delta both ways by halfAngle and measures the signed angle from each rotated
        /// vector to input; when input lies between the two, the angles have opposite signs and the
        /// sorted span contains zero.
        /// </summary>
        internal static void GetAngRange(out float2 angRange, float2 delta, float2 input, float halfAngle)
        {
            angRange = -1f;
            var minDelta = delta.RotateBy(-halfAngle);
            var maxDelta = delta.RotateBy(halfAngle);
            
            angRange.x = Vector2.SignedAngle(minDelta, input);
            angRange.y = Vector2.SignedAngle(maxDelta, input);
            // math.select yields xy when x < y and yx otherwise, so x always holds the smaller
            // angle.
            angRange = math.select(angRange.yx, angRange.xy, angRange.x < angRange.y);
        }

        private LinearRepeatSettings _repeatSettings;
        private float2 _previousUsedInput;
        private float _holdTimer;
        public struct Rect
        {
            public float2 min;
            public float2 max;
            /// <summary>
            /// Midpoint of min and max; for the single-position constructors it equals the point.
            /// </summary>
            public float2 center => math.lerp(min, max, 0.5f);
            public Rect(Vector2Int min, Vector2Int max)
            {
                this.min = math.float2(min.x, min.y);
                this.max = math.float2(max.x, max.y);
            }
            /// <summary>
            /// Single-position constructors make a zero-size rect whose min and max coincide.
            /// </summary>
            public Rect(Vector2Int pos)
            {
                this.min = math.float2(pos.x, pos.y);
                this.max = this.min;
            }
            public Rect(int2 pos)
            {
                this.min = pos;
                this.max = pos;
            }
            public Rect(float2 pos)
            {
                this.min = this.max = pos;
            }
        }
    }
}
