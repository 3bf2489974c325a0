/*
 * Battle-map version of the trigger system: range points come from a circle on the battle level,
 * distance is the path travel cost for the current team, and an interactor's team is read from its
 * troop.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Server.Entities
{
    public class BattleMapEntityTriggerSystem : AbstractMapEntityTriggerSystem
    {
        private ICommonBattleFacade _battleFacade;

        public BattleMapEntityTriggerSystem(ICommonBattleFacade battleFacade)
        {
            _battleFacade = battleFacade;
        }

        protected override Unity.Mathematics.int2[] GetPointsWithinRange(Vector2Int point, float range)
        {
            return _battleFacade.Level.PointsInCircle(point, range);
        }

        /// <summary>
        /// Uses the floored travel cost of the path's last node. If that cost is infinite and the
        /// path has more than one node, the second-to-last cost is used, and an empty path gives 0.
        /// Example: costs [0,1,2,∞] give 2.
        /// </summary>
        protected override float DistanceBetween(Vector2Int from, Vector2Int to)
        {
            var path = _battleFacade.Level.PointsInPath(_battleFacade.Teams.Current.Id, from, to, BattlePathType.Default);
            return path.Length > 1 && path[path.Length - 1].flooredTravelCost >= float.PositiveInfinity 
                ? path[path.Length - 2].flooredTravelCost 
                : path.Length == 0
                    ? 0f
                    : path[path.Length - 1].flooredTravelCost;
        }

        protected override IMapEntity GetMapEntityAt(int teamId, Vector2Int point)
        {
            return _battleFacade.MapEntities.GetAt(teamId, point);
        }

        protected override int GetInteractorTeamId(int interactorId)
        {
            return _battleFacade.Troops.Get(interactorId).TeamId;
        }
    }
}
