/*
 * Computes, per battle grid cell, a 2D push-apart offset for troops so that neighbouring troops
 * spread away from each other. GetOffset serves values from a point-keyed dictionary that is
 * filled lazily on first request while the dirty flag is set, and is then reused until Initialize
 * marks it dirty again. Rebuild snapshots troop occupancy from the id cache into row-major native
 * arrays, runs a Burst job synchronously, and copies the job's offsets into the dictionary. The
 * job sums an influence from every occupied neighbour within the radius into each occupied cell's
 * offset, then caps each offset at length 1. When the config flag is off, every query returns zero
 * and no rebuild happens.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Map.Cache;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Fennelia.Cartography;
using Fennelia.GameConfig;
using Fennelia.Grid;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    public class BattleTroopDistributor : IBattleTroopDistributor, IInitializable, IDisposable
    {
        /// <summary>
        /// Radius passed to the job; it bounds both the circle query and the distance falloff.
        /// </summary>
        private const int MAX_DISTANCE = 3;
        private const float MAX_MODIFIER = 1.25f;
        private readonly IDynamicIdCache _cache;
        private readonly ICartographyConverter _converter;
        private readonly ICartographyProvider _provider;
        private readonly bool _isActive;
        /// <summary>
        /// Keyed by grid point; holds the offset from the latest rebuild for every cell in the
        /// cache's grid.
        /// </summary>
        private Dictionary<int2, float2> _lookup = new Dictionary<int2, float2>();
        private bool _isDirty = true;

        [BurstCompile]
        private struct Job : IJob
        {
            [ReadOnly] public int width;
            [ReadOnly] public int radius;
            [ReadOnly] public float maxInfluenceMod;
            [ReadOnly] public NativeArray<Troop> troops;
            [ReadOnly] public Translator translator;
            public NativeArray<int2> circle;
            public NativeArray<float2> offsets;
            
            /// <summary>
            /// The first pass accumulates the influences and the second caps them, so the cap is
            /// applied to each cell's summed offset and not to single contributions.
            /// </summary>
            public void Execute()
            {
                for(int i=0; i<troops.Length; i++)
                {
                    Troop troop = troops[i];
                    if (!(troop.hasTroop)) continue;
                    // Fills the shared circle buffer with the cells around this troop and reports
                    // how many entries are valid through length.
                    translator.PointsInCircle(troop.point, radius, circle, out var length);
                    CalculateInfluence(troop.point, length);
                }

                for(int i=0; i<offsets.Length; i++)
                {
                    float2 m = offsets[i];
                    // Offsets longer than 1 are normalized to length 1; shorter ones keep their
                    // length, so two equal pushes of 0.625 in the same direction sum to 1.25 and
                    // are cut back to 1.
                    if (math.length(m) > 1f)
                    {
                        offsets[i] = math.normalize(m);
                    }
                }
            }

            /// <summary>
            /// Only the first length entries of the circle buffer are read, since later entries may
            /// be left over from an earlier troop.
            /// </summary>
            private void CalculateInfluence(int2 center, int length)
            {
                for (int i = 0; i < length; i++)
                {
                    int2 p = circle[i];
                    if (math.all((center == p))) continue;
                    int index = PointToIndex(p);
                    // Points whose row-major index falls outside the troop array are skipped.
                    if (index < 0 || index >= troops.Length) continue;
                    Troop troop = troops[index];
                    if (!(troop.hasTroop)) continue;
                    
                    float3 w_center = translator.PointToWorld((float2)center, 0);
                    float3 w_point = translator.PointToWorld((float2)p, 0);
                    
                    // Linear falloff from world distance: with distance 1.5 and radius 3, 1.5/3 =
                    // 0.5, 1 - 0.5 = 0.5, times 1.25 gives 0.625; distances at or past the radius
                    // give 0.
                    float mag = math.clamp(math.distance(w_center, w_point) / radius, 0f, 1f);
                    mag = 1f - mag;
                    mag *= maxInfluenceMod;
                    // The direction points from the neighbour toward the center, so the center's
                    // offset pushes it away from that neighbour.
                    float2 f_dir = math.normalize(w_center.xz - w_point.xz);
                    int h = PointToIndex(center);
                    float2 s = offsets[h];
                    s += f_dir * mag;
                    offsets[h] = s;
                }
            }
            /// <summary>
            /// Row-major indexing matching the order in which Rebuild fills the troop array.
            /// </summary>
            private int PointToIndex(int2 point)
            {
                return point.y * width + point.x;
            }
        }

        private struct Troop
        {
            public int2 point;
            public bool hasTroop;
        }
        
        [Inject]
        public BattleTroopDistributor(IGameConfig gameConfig, IDynamicIdCache cache, ICartographyConverter converter)
        {
            _cache = cache;
            _converter = converter;
            // Read once at construction; when false, GetOffset returns zero without ever
            // rebuilding.
            _isActive = gameConfig.GetValue<bool>("battle.distributeTroops", false);
        }
        public void Initialize()
        {
            _isDirty = true;
        }

        public void Dispose()
        {
            _lookup.Clear();
            _lookup = null;
        }

        public float2 GetOffset(int2 point)
        {
            if(!_isActive) return float2.zero;
            if(_isDirty) Rebuild();
            // After Dispose the dictionary is null, so queries fall back to zero; points outside
            // the grid also return zero.
            return _lookup is not null ? _lookup.GetValueOrDefault(point, float2.zero) : float2.zero;
        }
        
        private void Rebuild()
        {
            int size = _cache.size.x * _cache.size.y;
            NativeArray<Troop> troopsArr = new NativeArray<Troop>(size, Allocator.TempJob);
            NativeArray<float2> offsets = new NativeArray<float2>(size, Allocator.TempJob);
            
            // Scratch buffer reused for every troop's circle query; only the count reported by the
            // query is valid.
            NativeArray<int2> circle = new NativeArray<int2>(81, Allocator.TempJob);
            int h = 0;
            // Y outer and x inner gives index y * width + x, the layout that PointToIndex expects.
            for(int y=0;y< _cache.size.y;y++)
            for(int x=0;x< _cache.size.x;x++)
            {
                int2 point = new int2(x, y);
                troopsArr[h] = new Troop { point = point, hasTroop = _cache.HasAt(point) };
                h++;
            }
            
            Job job = new Job
            {
                translator = _converter.Translator,
                width = _cache.size.x,
                radius = MAX_DISTANCE,
                maxInfluenceMod = MAX_MODIFIER,
                troops = troopsArr,
                circle = circle,
                offsets = offsets
            };
            
            // Completing straight after scheduling makes the job run synchronously, so the native
            // arrays can be read and disposed right after.
            JobHandle handle = job.Schedule();
            handle.Complete();
            _lookup.Clear();
            for(int i=0; i< offsets.Length; i++)
            {
                _lookup[troopsArr[i].point] = offsets[i];
            }
            troopsArr.Dispose();
            offsets.Dispose();
            circle.Dispose();
            _isDirty = false;
        }
    }
}
