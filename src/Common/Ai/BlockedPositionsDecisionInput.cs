/*
 * Caches, for each team id, the set of grid positions the AI treats as blocked. The set is the
 * union of the positions from every BlockedMovementData registered for that team.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class BlockedPositionsDecisionInput : AbstractDecisionInputCache<int, BlockedPositionsDecisionInput.Data>
    {
        public class Data
        {
            public readonly HashSet<Vector2Int> BlockedPositions;

            public Data(HashSet<Vector2Int> blockedPositions)
            {
                BlockedPositions = blockedPositions;
            }
        }

        [Inject] private IAiDataRegistry _dataRegistry;

        public BlockedPositionsDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        protected override Data Create(int teamId)
        {
            var blockedMovementDatas = _dataRegistry.GetForTeam<BlockedMovementData>(teamId);
            // The HashSet merges positions reported by several records, so each blocked cell
            // appears only once.
            HashSet<Vector2Int> blockedPositions = new HashSet<Vector2Int>();
            // With no records the result is an empty set, not null.
            if (blockedMovementDatas.Any())
            {
                blockedPositions.AddRange(blockedMovementDatas.SelectMany(b => b.BlockedPositions));
            }
            return new Data(blockedPositions);
        }
    }
}
