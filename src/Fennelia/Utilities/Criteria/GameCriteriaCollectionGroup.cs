/*
 * Level-editor data for one criteria group: an operator joining its entries, and the entry list,
 * exposed through the interface for GameCriteria to fold.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest;

namespace Fennelia.Utilities.Criteria
{
    [Serializable]
    public class GameCriteriaCollectionGroup : IGameCriteriaCollectionGroup
    {
        [LevelEditor("LevelEditor/GameCriteria/LogicalOperator", false, ContentProfileType.Consistent)]
        public LogicalOperators logicalOperator;

        public LogicalOperators LogicalOperator => logicalOperator;
        /// <summary>
        /// The list is initialised empty, which GameCriteria treats as a passing group.
        /// </summary>
        public IEnumerable<IGameCriteriaEntry> Entries => entries;

        [LevelEditor("LevelEditor/GameCriteria/Entries", false, ContentProfileType.Consistent)]
        public List<GameCriteriaEntry> entries = new List<GameCriteriaEntry>();
    }
}
