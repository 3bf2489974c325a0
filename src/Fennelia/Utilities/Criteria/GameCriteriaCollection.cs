/*
 * Level-editor data for the top of a criteria tree: an operator joining the groups, and the groups
 * themselves, exposed read-only through the interface.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest;

namespace Fennelia.Utilities.Criteria
{
    [Serializable]
    public class GameCriteriaCollection : IGameCriteriaCollection
    {
        [LevelEditor("LevelEditor/GameCriteria/LogicalOperator", false, ContentProfileType.Consistent)]
        public LogicalOperators logicalOperator;

        public LogicalOperators LogicalOperator => logicalOperator;
        /// <summary>
        /// The list starts empty rather than null, so the Any call in GameCriteria works on a newly
        /// constructed collection.
        /// </summary>
        public IEnumerable<IGameCriteriaCollectionGroup> Groups => groups;

        [LevelEditor("LevelEditor/GameCriteria/Groups", false, ContentProfileType.Consistent)]
        public List<GameCriteriaCollectionGroup> groups = new List<GameCriteriaCollectionGroup>();
    }
}
