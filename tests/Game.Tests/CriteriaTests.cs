/*
 * Checks how the adventure's criteria evaluate a collection of groups against the ServerAdventure
 * state. Round, Group and Collection build criteria over the global Round question, with the
 * compared value written as a string. Criteria seeds the state before resolving the checker, so
 * every check sees round 3 and commander 7.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Gamestate;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class CriteriaTests
    {
        private static GameCriteriaEntry Round(Comparisons comparison, int value, bool invert = false)
        {
            // The entry targets the global question, so its result depends only on the state's
            // round number, not on the commander.
            return new GameCriteriaEntry
            {
                target = Targets.Global,
                globalTarget = new Fennelia.Utilities.Criteria.Global.Criteria
                {
                    question = Fennelia.Utilities.Criteria.Global.Questions.Round,
                    comparison = comparison,
                    value = value.ToString(),
                    invert = invert
                }
            };
        }

        private static GameCriteriaCollection Collection(LogicalOperators between, params GameCriteriaCollectionGroup[] groups)
        {
            return new GameCriteriaCollection { logicalOperator = between, groups = groups.ToList() };
        }

        private static GameCriteriaCollectionGroup Group(LogicalOperators within, params GameCriteriaEntry[] entries)
        {
            return new GameCriteriaCollectionGroup { logicalOperator = within, entries = entries.ToList() };
        }

        /// <summary>
        /// The adventure's criteria over a small state: round 3 and one commander (id 7) of team 1.
        /// </summary>
        private static IGameCriteria Criteria(Dictionary<string, SceneContext> contexts)
        {
            var container = contexts["ServerAdventure"].Container;
            var state = container.Resolve<IAdventureState>();
            state.RoundData.RoundNumber = 3;
            state.Commanders.Add(new SongsOfConquest.Common.Gamestate.Commander.CommanderState(7) { TeamId = 1 });
            return container.Resolve<IGameCriteria>();
        }

        [Fact]
        public void ACollectionIsEvaluatedAgainstTheAdventureState()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var criteria = Criteria(contexts);

            // With the round at 3, "at least 2 and below 4" holds. In the second collection "above
            // 3" fails, and the And group fails with it.
            var met = Collection(LogicalOperators.And, Group(LogicalOperators.And, Round(Comparisons.GreaterOrEqual, 2), Round(Comparisons.Less, 4)));
            var notMet = Collection(LogicalOperators.And, Group(LogicalOperators.And, Round(Comparisons.GreaterOrEqual, 2), Round(Comparisons.Greater, 3)));

            Assert.True(criteria.Check(7, 0, met));
            Assert.False(criteria.Check(7, 0, notMet));
            Host.Program.Frame(contexts);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void OperatorsInversionAndUnknownCommander()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var criteria = Criteria(contexts);
            var pass = Round(Comparisons.Equals, 3);
            var fail = Round(Comparisons.Equals, 4);

            // Or within a group: one met entry is enough; And between groups needs every group.
            Assert.True(criteria.Check(7, 0, Collection(LogicalOperators.And, Group(LogicalOperators.Or, fail, pass))));
            Assert.False(criteria.Check(7, 0, Collection(LogicalOperators.And, Group(LogicalOperators.Or, fail, pass), Group(LogicalOperators.And, fail))));
            Assert.True(criteria.Check(7, 0, Collection(LogicalOperators.Or, Group(LogicalOperators.And, fail), Group(LogicalOperators.And, pass))));
            // Invert flips the checker's answer.
            Assert.False(criteria.Check(1, 7, 0, Round(Comparisons.Equals, 3, invert: true), out _));
            Assert.True(criteria.Check(1, 7, 0, Round(Comparisons.Equals, 4, invert: true), out _));
            // A commander id that is not in the state fails a non-empty list; an empty collection passes.
            Assert.False(criteria.Check(99, 0, Collection(LogicalOperators.And, Group(LogicalOperators.And, pass))));
            Assert.True(criteria.Check(99, 0, Collection(LogicalOperators.And)));
            Host.Program.Stop(contexts);
        }
    }
}
