/*
 * Turns a set of CameraZoomAngle keyframes into one continuous camera zoom. Recalculate derives
 * each keyframe's distance, normalizes it and orders the keyframes from nearest to farthest. It
 * then fits Catmull-Rom splines over packed groups of distance and angle, offset, lens,
 * depth-of-field, fog, sky and curved-world values, and finds the time of the default keyframe.
 * Evaluate passes a zoom time through the supplied AnimationCurve, and when normalizing also
 * through a curve from normalized distance to keyframe position. It then samples every spline at
 * that time into an EvaluationResult. Recalculate writes CalculatedDistance and NormalizedTime
 * back onto the keyframe assets.
 */
using Fennelia.Cartography.CurvedWorld;
using Fennelia.Utilities;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Utilities {
    public class CameraZoomCurve {
        private const int RESOLUTION = 64;

        private readonly CameraZoomAngle[] _angles;
        private readonly float _tileSize;
        private readonly AnimationCurve _curve;
        private readonly bool _normalize;

        private float _defaultTime;
        private AnimationCurve _distanceCurve;
        private CatmullRomSpline2D _splineDistanceAngle;
        private CatmullRomSpline3D _splineOffset;
        private CatmullRomSpline4D _splineLens;
        private CatmullRomSpline4D _splineDepthOfField;
        private CatmullRomSpline3D _splineFog;
        private CatmullRomSpline4D _splineSky;
        private CatmullRomSpline3D _splineCurvedWorld;

        /// <summary>
        /// Starts at -1 so the first Recalculate never matches and always builds the splines.
        /// </summary>
        private float _lastCameraAspect = -1.0f;

        public CameraZoomCurve(CameraZoomAngle[] angles, float tileSize, AnimationCurve curve, bool normalize) {
            _angles = angles;
            _tileSize = tileSize;
            _curve = curve;
            _normalize = normalize;

            Recalculate();
        }

        public float DefaultTime
        {
            get { return _defaultTime; }
        }

        public void Recalculate() {
            // Falls back to a 16:9 ratio when there is no main camera. The aspect only decides
            // whether to rebuild; CalculateDistance itself uses a fixed 16:9 ratio.
            var cameraAspectRatio = Camera.main != null ? Camera.main.aspect : 1.777778f;
            if (math.abs(cameraAspectRatio - _lastCameraAspect) < 0.001f) {
                return;
            }

            _angles.ForEach(x => {
                x.CalculatedDistance = x.UseDistanceApproximation ? CalculateDistance(
                    x.ApproximateResolution, x.Fov
                ) : x.Distance;
            });

            float minDistance = _angles.Min(x => x.CalculatedDistance);
            float maxDistance = _angles.Max(x => x.CalculatedDistance);
            float lengthDistance = maxDistance - minDistance;
            _angles.ForEach(x => {
                // Distances of 40, 64 and 100 give times of 0, 0.4 and 1.
                x.NormalizedTime = math.clamp(
                    (x.CalculatedDistance - minDistance) / lengthDistance,
                    0.0f, 1.0f
                );
            });

            // Both the splines and _distanceCurve take keyframes in array order, so this sort must
            // come first.
            _angles.Sort((a, b) => a.CalculatedDistance.CompareTo(b.CalculatedDistance));

            _splineDistanceAngle = new CatmullRomSpline2D(_angles.Select(x => new float2(x.CalculatedDistance, x.Angle)), RESOLUTION);
            _splineOffset = new CatmullRomSpline3D(_angles.Select(x => new float3(x.Offset.x, x.Offset.y, x.Offset.z)).ToList(), RESOLUTION);
            _splineLens = new CatmullRomSpline4D(_angles.Select(x => new float4(x.Fov, x.FarDistance, x.LensShift.x, x.LensShift.y)).ToList(), RESOLUTION);
            _splineDepthOfField = new CatmullRomSpline4D(_angles.Select(x => new float4(x.FocusDistance, x.FocalLength, x.Aperture, x.NearDistance)).ToList(), RESOLUTION);
            // Booleans travel as 1 or 0; Evaluate treats any positive interpolated value as
            // enabled.
            _splineFog = new CatmullRomSpline3D(_angles.Select(x => new float3(x.EnableFog ? 1 : 0, x.FogDistance.x, x.FogDistance.y)).ToList(), RESOLUTION);
            _splineSky = new CatmullRomSpline4D(_angles.Select(x => new float4(x.EnableSky ? 1 : 0, x.SkyOffset.x, x.SkyOffset.y, x.SkyOffset.z)).ToList(), RESOLUTION);
            _splineCurvedWorld = new CatmullRomSpline3D(_angles.Select(x => new float3(x.CurvedWorldSettings.start, x.CurvedWorldSettings.stop, x.CurvedWorldSettings.curve)).ToList(), RESOLUTION);

            _distanceCurve = new AnimationCurve();
            // Keys map normalized distance to evenly spaced keyframe positions: with the times 0,
            // 0.4 and 1 above, the keys are (0, 0), (0.4, 0.5) and (1, 1).
            for (int i = 0; i < _angles.Length; ++i) {
                float progress = (float)i / (float)(_angles.Length - 1);
                _distanceCurve.AddKey(_angles[i].NormalizedTime, progress);
            }

            // FirstOrDefault yields a wanted distance of 0 when no keyframe is marked Default.
            _defaultTime = FindTime(
                minDistance, maxDistance,
                _angles.Where(x => { return x.Default; }).Select(x => { return x.CalculatedDistance; }).FirstOrDefault()
            );
            _lastCameraAspect = cameraAspectRatio;
        }

        /// <summary>
        /// Narrows the bracket around wantedDistance in three passes. Each pass samples (max-min)/4
        /// points, so a 64-unit span gives 16 samples. A span under 4 gives zero samples and a
        /// result of 0.5.
        /// </summary>
        private float FindTime(float minDistance, float maxDistance, float wantedDistance) {
            // The (int) cast applies to the span before the division, so the remainder is dropped:
            // a span of 61.9 gives 61 / 4 = 15.
            var searchResolution = (int)(maxDistance - minDistance) / 4;
            var min = FindRange(0f, 1f, searchResolution);
            var result = FindRange(min.min, min.max, searchResolution);
            var final = FindRange(result.min, result.max, searchResolution);
            // Each pass searches inside the previous bracket, narrowing toward the input time
            // whose spline distance equals wantedDistance.
            return final.average;

            (float min, float max, float average) FindRange(float start, float end, int resolution) {
                var rangeMin = 0.0f;
                var rangeMax = end;
                for (int i = 0; i < resolution; ++i) {
                    float time = math.lerp(start, end, (float)i / (float)resolution);
                    // Samples go through ModulateTime, so the returned time is in the same space
                    // that Evaluate accepts.
                    float distance = _splineDistanceAngle.Evaluate(ModulateTime(time)).x;
                    // The low end of the bracket is the last sample still short of the wanted
                    // distance, and the high end is the first sample past it. The loop stops
                    // there, and the returned average is their midpoint.
                    if (distance < wantedDistance) {
                        rangeMin = time;
                        continue;
                    }
                    if (distance > wantedDistance) {
                        rangeMax = time;
                        break;
                    }
                }
                return (rangeMin, rangeMax, rangeMin + ((rangeMax - rangeMin) / 2.0f));
            }
        }

        /// <summary>
        /// Worked example: tileSize 1 and approximateResolution 2 give a target width of 5. A 25°
        /// vertical fov widened for 16:9 has a half-angle tangent of about 0.394, so the distance
        /// is 2.5 / 0.394 ≈ 6.3.
        /// </summary>
        private float CalculateDistance(float approximateResolution, float fov) {
            float WorldSize = _tileSize * 10.0f;

            float targetResolution = WorldSize / approximateResolution;

            // Converts the vertical fov to a horizontal one for 16:9 using tan(h/2) = tan(v/2) *
            // 16/9.
            float horizontalFov = 2 * Mathf.Atan(Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f) * 16.0f / 9.0f);
            horizontalFov = Mathf.Abs(horizontalFov);

            // Returns the distance at which half the target width fills half the horizontal field
            // of view.
            return (targetResolution / 2.0f) / Mathf.Tan(horizontalFov / 2.0f);
        }

        private float ModulateTime(float time) {
            var result = _curve.Evaluate(time);
            if (_normalize) {
                // Treats the output of _curve as a normalized distance and converts it to the
                // matching keyframe position along the splines.
                result = _distanceCurve.Evaluate(result);
            }
            return result;
        }

        public EvaluationResult Evaluate(float time) {
            time = ModulateTime(time);

            var distanceAngle = _splineDistanceAngle.Evaluate(time);
            var offset = _splineOffset.Evaluate(time);
            var lens = _splineLens.Evaluate(time);
            var dof = _splineDepthOfField.Evaluate(time);
            var fog = _splineFog.Evaluate(time);
            var sky = _splineSky.Evaluate(time);
            var curvedWorld = _splineCurvedWorld.Evaluate(time);

            // Unpacks the packed splines; nearDistance comes from the depth-of-field spline's w
            // component, not from the lens spline.
            return new EvaluationResult {
                distance = distanceAngle.x,
                angle = distanceAngle.y,
                offset = offset,
                fov = lens.x,
                nearDistance = dof.w,
                farDistance = lens.y,
                lensShift = lens.zw,
                depthOfField = dof.xyz,
                fogEnabled = fog.x > 0.0f,
                fogStartDistance = fog.y,
                fogEndDistance = fog.z,
                skyEnabled = sky.x > 0.0f,
                skyOffset = sky.yzw,
                curvedWorld = curvedWorld
            };
        }

        /// <summary>
        /// Camera settings for one zoom time, as produced by Evaluate.
        /// </summary>
        [System.Serializable]
        public struct EvaluationResult {
            public float distance;
            public float angle;
            public float3 offset;
            public float fov;
            public float nearDistance;
            public float farDistance;
            public float2 lensShift;
            /// <summary>
            /// Focus distance, focal length and aperture, in that order.
            /// </summary>
            public float3 depthOfField;
            public bool fogEnabled;
            public float fogStartDistance;
            public float fogEndDistance;
            public bool skyEnabled;
            public float3 skyOffset;
            /// <summary>
            /// Curved-world start, stop and curve values, in that order.
            /// </summary>
            public float3 curvedWorld;
        }
    }
}
