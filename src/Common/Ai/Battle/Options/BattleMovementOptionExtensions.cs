using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    /// <summary>
    /// Checks the battle AI makes about a troop standing on a given hex.
    /// </summary>
    public static class BattleMovementOptionExtensions
    {
        /// <summary>
        /// Whether the troop could shoot from the position: no living enemy may stand next to it.
        /// </summary>
        public static bool CouldPerformRangedAttackIfAtPosition(this IBattleTroopState troop, ICartographyConverter converter,
            ICommonBattleFacade battleFacade, Vector2Int position)
        {
            if (!troop.GetCanAttackRanged())
            {
                return false;
            }

            var neighbours = converter.NeighbouringPoints(position.ToInt2());
            return !battleFacade.Troops.GetAllEnemiesOf(troop.TeamId)
                .Any(enemy => enemy.GetIsAlive() && neighbours.Any(point => point.Equals(enemy.Position.ToInt2())));
        }
    }
}
