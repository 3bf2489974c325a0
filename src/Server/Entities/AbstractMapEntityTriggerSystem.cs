/*
 * Finds map entities around an interactor's position and runs their trigger handling, with
 * subclasses supplying the point search, distance metric, entity lookup and team lookup.
 * CanTrigger reports whether any entity within range would trigger. TryTrigger collects every
 * validation result from each distinct entity in range, then handles the successes in ascending
 * distance through the entity's matching server component, stopping after the first
 * SuccessAndStop. _triggerResults is one buffer reused across calls and cleared at the start of
 * each TryTrigger.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Fennelia.Networking;

namespace SongsOfConquest.Server.Entities
{
    public abstract class AbstractMapEntityTriggerSystem : ITriggerSystemEntry
    {
        /// <summary>
        /// Radius for the subclass point search. The distance later given to CanTrigger comes from
        /// the subclass metric and may differ from this radius.
        /// </summary>
        private const float MaximumTriggerDistance = 4f;

        private List<TriggerResult> _triggerResults = new List<TriggerResult>();

        protected abstract Unity.Mathematics.int2[] GetPointsWithinRange(Vector2Int point, float range);

        protected abstract float DistanceBetween(Vector2Int from, Vector2Int to);

        protected abstract IMapEntity GetMapEntityAt(int teamId, Vector2Int point);

        protected abstract int GetInteractorTeamId(int interactorId);

        /// <summary>
        /// Stops at the first entity that can trigger. An entity covering several points may be
        /// checked more than once here.
        /// </summary>
        public bool CanTrigger(int interactorId, Vector2Int position)
        {
            foreach (Unity.Mathematics.int2 b in GetPointsWithinRange(position, MaximumTriggerDistance))
            {
                Vector2Int mapEntityPoint = b.ToVector2Int();
                IMapEntity mapEntity = GetMapEntityAt(GetInteractorTeamId(interactorId), mapEntityPoint);

                if (mapEntity == null)
                {
                    continue;
                }

                // Distance is measured to the entity's Position, not to the scanned point that
                // found it.
                var distance = DistanceBetween(position, mapEntity.Position);
                if (mapEntity.CanTrigger(interactorId, distance, out _))
                {
                    return true;
                }
            }

            return false;
        }

        public void TryTrigger(int interactorId, Vector2Int position, Vector2Int _, IAbstractCommandResponseBuilder responseBuilder)
        {
            _triggerResults.Clear();

            Unity.Mathematics.int2[] points = GetPointsWithinRange(position, MaximumTriggerDistance);
            for (var i = 0; i < points.Length; i++)
            {
                Vector2Int mapEntityPoint = points[i].ToVector2Int();
                IMapEntity mapEntity = GetMapEntityAt(GetInteractorTeamId(interactorId), mapEntityPoint);

                // Skips entities already recorded, so an entity found on several points
                // contributes its results only once.
                if (mapEntity == null || _triggerResults.Exists(x => x.mapEntity == mapEntity))
                {
                    continue;
                }

                var distance = DistanceBetween(position, mapEntity.Position);
                if (mapEntity.CanTrigger(interactorId, distance, out MapEntityValidationResult[] results))
                {
                    for (var j = 0; j < results.Length; j++)
                    {
                        _triggerResults.Add(new TriggerResult
                        {
                            mapEntity = mapEntity,
                            distance = distance,
                            result = results[j]
                        });
                    }
                }
            }

            // OrderBy is a stable sort, so entries at equal distance keep scan order and each
            // entity's results keep their own order.
            foreach (TriggerResult triggerResult in _triggerResults.OrderBy(x => x.distance))
            {
                TriggerResult validationResult = triggerResult;
                if (validationResult.result.Result == MapEntityValidationResult.ResultType.Success ||
                    validationResult.result.Result == MapEntityValidationResult.ResultType.SuccessAndStop)
                {
                    // If no IServerMapEntityComponent matches the result's component type, nothing
                    // is handled, but a SuccessAndStop still ends processing below.
                    if (validationResult.mapEntity.GetComponent(validationResult.result.ComponentType) is
                        IServerMapEntityComponent entityComponent)
                    {
                        entityComponent.HandleTriggerResult(interactorId, responseBuilder);
                    }

                    // A plain Success continues to further results; SuccessAndStop ends
                    // processing after it is handled, and failures are skipped.
                    if (validationResult.result.Result == MapEntityValidationResult.ResultType.SuccessAndStop)
                    {
                        break;
                    }
                }
            }
        }

        private struct TriggerResult
        {
            public IMapEntity             mapEntity;
            public float                  distance;
            public MapEntityValidationResult result;
        }
    }
}
