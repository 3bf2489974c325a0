/*
 * Decides which map tiles an entity blocks, and for which teams. Blocking tiles are stored as
 * local offsets in the overridable data, and world tiles are those offsets added to the entity
 * position. IsBlockedFor gates each per-team point query: a provider, when set, decides alone;
 * otherwise the entity category and the status decide. The size and the world points are cached,
 * and SetShape clears both caches, so writing the points any other way leaves both caches stale.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities
{
    public abstract class CommonLocationComponent : AbstractMapEntityComponent<LocationComponentOverridableData,
            EmptyMapEntityComponentStaticData, ILocationComponent>,
        ILocationComponent
    {
        /// <summary>
        /// Shared zero-length result for teams that are not blocked, so those queries allocate
        /// nothing.
        /// </summary>
        static Vector2Int[] _noBlockingPoints = Array.Empty<Vector2Int>();

        /// <summary>
        /// (-1,-1) marks the size as not yet computed; Size fills it on first read and SetShape
        /// resets it.
        /// </summary>
        Vector2Int   _size                        = new(-1, -1);
        /// <summary>
        /// Entity position that _cachedCalculatedPositions was built for.
        /// </summary>
        Vector2Int   _cachedCalculatedPositionOrigin = Vector2Int.zero;

        /// <summary>
        /// Used only to look up the owning team and partnerships for BlocksNotPartners.
        /// </summary>
        [Inject] ICommonAdventureFacade _adventureFacade;

        /// <summary>
        /// World-space blocking points; null until first computed and again after SetShape.
        /// </summary>
        Vector2Int[] _cachedCalculatedPositions;

        /// <summary>
        /// When set, IsBlockedFor defers to it entirely and ignores category and status.
        /// </summary>
        ILocationComponentProvider _provider;

        /// <summary>
        /// Bounding extent of the local blocking points, max minus min per axis, so one point gives
        /// (0,0). It ignores the provider and any team.
        /// </summary>
        public Vector2Int Size
        {
            get
            {
                // Returns zero without touching the cache, and the status is rechecked on every
                // read, so SetStatus needs no cache reset.
                if (OverridableData.Status == LocationComponentStatus.BlocksNone
                    || !Entity.Category.IsBlocking())
                {
                    return Vector2Int.zero;
                }

                if (_size is { x: >= 0, y: >= 0 })
                {
                    return _size;
                }

                var minX = int.MaxValue;
                // The max starts at 0, so the origin always counts toward the extent: x values -3
                // to -1 give a width of 3, not 2.
                var maxX = 0;
                var minY = int.MaxValue;
                var maxY = 0;

                for (var i = 0; i < OverridableData.LocalBlockingPoints.Length; i++)
                {
                    var point = OverridableData.LocalBlockingPoints[i];
                    if (point.x < minX)
                    {
                        minX = point.x;
                    }

                    if (point.x > maxX)
                    {
                        maxX = point.x;
                    }

                    if (point.y < minY)
                    {
                        minY = point.y;
                    }

                    if (point.y > maxY)
                    {
                        maxY = point.y;
                    }
                }

                // Points (0,0),(1,0),(2,1) give minX 0, maxX 2, minY 0, maxY 1, so the size is
                // (2,1).
                _size = new Vector2Int(maxX - minX, maxY - minY);
                return _size;
            }
        }

        /// <summary>
        /// Team -1 counts as no team: IsInPartnershipWithThisEntity rejects negative ids, so
        /// BlocksNotPartners locations block it unless a provider decides otherwise.
        /// </summary>
        public Vector2Int[] LocalBlockingPoints => LocalBlockingPointsForTeam(-1);

        public Vector2Int[] CalculatedBlockingPoints
        {
            get
            {
                return CalculatedBlockingPointsForTeam(-1);
            }
        }

        /// <summary>
        /// Returns the stored array itself, so writing into the result changes the shape without
        /// clearing either cache.
        /// </summary>
        public Vector2Int[] LocalBlockingPointsForTeam(int teamId)
        {
            if (!IsBlockedFor(teamId))
            {
                return _noBlockingPoints;
            }

            return OverridableData.LocalBlockingPoints;
        }

        /// <summary>
        /// Averages the world points on each axis and truncates with the int cast: (2,5) and (3,5)
        /// give (2,5). Returns false with (0,0) when nothing blocks.
        /// </summary>
        public bool TryCalculateCenterPoint(out Vector2Int centerPoint)
        {
            var points = CalculatedBlockingPointsForTeam(-1);
            centerPoint = Vector2Int.zero;

            if (points.Length == 0)
            {
                return false;
            }

            centerPoint = new Vector2Int((int)points.Average(bp => bp.x), (int)points.Average(bp => bp.y));

            return true;
        }

        public Vector2Int[] CalculatedBlockingPointsForTeam(int teamId)
        {
            // The shared empty array is returned without touching the cache, which is shared by
            // all teams that are blocked.
            if (!IsBlockedFor(teamId))
            {
                return _noBlockingPoints;
            }

            // The cache is keyed only on the entity position; SetShape clears it.
            if (_cachedCalculatedPositions != null && _cachedCalculatedPositionOrigin == Entity.Position)
            {
                return _cachedCalculatedPositions;
            }

            // Each local offset is added to the position: position (10,4) with offset (1,-1) gives
            // (11,3). The cached array is handed out directly on later calls.
            _cachedCalculatedPositions = OverridableData.LocalBlockingPoints.Select(x => Entity.Position + x).ToArray();
            _cachedCalculatedPositionOrigin = Entity.Position;
            return _cachedCalculatedPositions;
        }

        /// <summary>
        /// The provider is checked first, then the entity category, then the status; a status
        /// outside the three known values throws.
        /// </summary>
        public bool IsBlockedFor(int teamId)
        {
            if (_provider != null)
            {
                return _provider.IsBlockedFor(teamId);
            }

            if (!Entity.Category.IsBlocking())
            {
                return false;
            }

            return OverridableData.Status switch
            {
                LocationComponentStatus.BlocksAll => true,
                LocationComponentStatus.BlocksNone => false,
                LocationComponentStatus.BlocksNotPartners => !IsInPartnershipWithThisEntity(teamId),
                _ => throw new ArgumentOutOfRangeException(
                    $"Support for status {OverridableData.Status} not implemented, you should get a programmer in here"
                ),
            };
        }

        /// <summary>
        /// Unlike IsBlockedFor, this ignores the provider and the entity category.
        /// BlocksNotPartners lets through only the team that claimed the entity's battle claimable
        /// component, and blocks everyone when that component is missing.
        /// </summary>
        public bool IsBlockedForInBattle(int teamId)
        {
            return OverridableData.Status switch
            {
                LocationComponentStatus.BlocksAll => true,
                LocationComponentStatus.BlocksNone => false,
                LocationComponentStatus.BlocksNotPartners => !Entity.TryGetComponent<Battle.IBattleClaimableComponent>(out var battleClaimableComponent) ||
                                                             battleClaimableComponent.ClaimedTeamId != teamId,
                _ => throw new ArgumentOutOfRangeException(
                    $"Support for status {OverridableData.Status} not implemented, you should get a programmer in here"
                ),
            };
        }

        public void SetStatus(LocationComponentStatus newStatus)
        {
            OverridableData.Status = newStatus;
        }

        public LocationComponentStatus GetStatus()
        {
            return OverridableData.Status;
        }

        public void SetShape(ComponentShape.Type type)
        {
            // The cached size and cached points are reset here.
            OverridableData.LocalBlockingPoints = ComponentShape.GetShape(type);
            _size = new Vector2Int(-1, -1);
            _cachedCalculatedPositions = null;
        }

        /// <summary>
        /// Returns the tile centred on the footprint's x extent and one row below its lowest point,
        /// relative to the entity position: x from 0 to 2 and minY 0 give position + (1,-1).
        /// Non-blocking entities use their own position.
        /// </summary>
        public Vector2Int CalculateWorldEntrance()
        {
            if (OverridableData.Status == LocationComponentStatus.BlocksNone
                || !Entity.Category.IsBlocking())
            {
                return Entity.Position;
            }
            
            var minX = int.MaxValue;
            var maxX = 0;
            var minY = int.MaxValue;

            for (var i = 0; i < OverridableData.LocalBlockingPoints.Length; i++)
            {
                var point = OverridableData.LocalBlockingPoints[i];
                if (point.x < minX)
                {
                    minX = point.x;
                }

                if (point.x > maxX)
                {
                    maxX = point.x;
                }

                if (point.y < minY)
                {
                    minY = point.y;
                }
            }
            
            return Entity.Position + new Vector2Int((maxX - minX) / 2, minY - 1);
        }

        /// <summary>
        /// Also forces BlocksNotPartners; ClearProvider does not restore the earlier status.
        /// </summary>
        public void SetProvider(ILocationComponentProvider provider)
        {
            _provider = provider;
            OverridableData.Status = LocationComponentStatus.BlocksNotPartners;
        }

        public void ClearProvider()
        {
            _provider = null;
        }

        bool IsInPartnershipWithThisEntity(int teamId)
        {
            // A negative team is never a partner, and the entity's owner comes from the facade on
            // every call.
            return teamId >= 0 && _adventureFacade.Teams.IsInPartnership(teamId, _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id));
        }
    }
}
