/*
 * Evaluates a two-level criteria tree: a collection of groups, each group a list of entries, with
 * And or Or at each level. The collection overload folds its groups through the group overload.
 * That overload looks up the current wielder to find its team, then folds each entry through the
 * entry overload. The entry overload dispatches on the runtime type of the entry's target criteria
 * to the matching checker and applies that criteria's Invert flag. Empty collections, null or
 * empty groups and null entries all pass, while a group whose wielder id matches no commander
 * fails.
 */
using System;
using System.Linq;
using Fennelia.Utilities.Criteria.Global;
using Fennelia.Utilities.Criteria.MapEntity;
using Fennelia.Utilities.Criteria.Team;
using Fennelia.Utilities.Criteria.Test;
using Fennelia.Utilities.Criteria.Wielder;
using UnityEngine.Scripting;

namespace Fennelia.Utilities.Criteria
{
    [Preserve]
    public class GameCriteria : IGameCriteria
    {
        private readonly SongsOfConquest.Common.ICommanderProvider _wielderProvider;
        private readonly Team.IChecker _teamChecker;
        private readonly Wielder.IChecker _wielderChecker;
        private readonly MapEntity.IChecker _mapEntityChecker;
        private readonly Global.IChecker _globalChecker;
        private readonly Test.Checker _testChecker;

        public GameCriteria(
            SongsOfConquest.Common.ICommanderProvider wielderProvider,
            Team.IChecker teamChecker,
            Wielder.IChecker wielderChecker,
            MapEntity.IChecker mapEntityChecker,
            Global.IChecker globalChecker)
        {
            _wielderProvider = wielderProvider;
            _teamChecker = teamChecker;
            _wielderChecker = wielderChecker;
            _mapEntityChecker = mapEntityChecker;
            _globalChecker = globalChecker;
            // The Test checker is built here directly; every other checker comes in through the
            // constructor.
            _testChecker = new Test.Checker();
        }

        public bool Check(int currentWielderId, int currentMapEntityId, IGameCriteriaCollection collection)
        {
            // This guard makes an empty collection pass under Or as well, where Any over no groups
            // would return false.
            if (!collection.Groups.Any())
            {
                return true;
            }

            switch (collection.LogicalOperator)
            {
                case LogicalOperators.And:
                    // All stops at the first failing group and Any at the first passing one, so
                    // later groups may never be evaluated.
                    return collection.Groups.All(group => Check(currentWielderId, currentMapEntityId, group.LogicalOperator, group.Entries));
                case LogicalOperators.Or:
                    return collection.Groups.Any(group => Check(currentWielderId, currentMapEntityId, group.LogicalOperator, group.Entries));
                default:
                    throw new NotImplementedException($"Missing implementation of logical operator: {collection.LogicalOperator}");
            }
        }

        public bool Check(int currentWielderId, int currentMapEntityId, LogicalOperators logicalOperator, System.Collections.Generic.IEnumerable<IGameCriteriaEntry> entries)
        {
            if (entries == null)
            {
                return true;
            }

            // Materialising once lets the Any check and the fold below enumerate the entries
            // without running a lazy sequence twice.
            var criteria = entries as IGameCriteriaEntry[] ?? entries.ToArray();
            if (!criteria.Any())
            {
                return true;
            }

            // SingleOrDefault throws if two commanders share the id. No match fails the whole
            // group, even when its entries only test global state.
            var currentWielder = _wielderProvider.Commanders.SingleOrDefault(wielder => wielder.Id == currentWielderId);
            if (currentWielder == null)
            {
                return false;
            }
            
            var currentTeamID = currentWielder.TeamId;

            switch (logicalOperator)
            {
                case LogicalOperators.And:
                    // Entry formulas are discarded at this level; only the entry overload exposes
                    // them.
                    return criteria.All(entry => Check(currentTeamID, currentWielderId, currentMapEntityId, entry, out _));
                case LogicalOperators.Or:
                    return criteria.Any(entry => Check(currentTeamID, currentWielderId, currentMapEntityId, entry, out _));
                default:
                    throw new NotImplementedException($"Missing implementation of logical operator: {logicalOperator}");
            }
        }

        /// <summary>
        /// A null entry passes with the formula "null", and no Invert flag applies to it.
        /// </summary>
        public bool Check(int currentTeamId, int currentWielderId, int currentMapEntityId, IGameCriteriaEntry entry, out string formula)
        {
            if (entry == null)
            {
                formula = "null";
                return true;
            }

            var criteria = entry.GetTargetCriteria();
            // Each arm pairs the checker's raw result with that criteria's Invert flag, so the
            // flip below is applied in one place.
            var result = criteria switch
            {
                Team.Criteria teamCriteria => (_teamChecker.Check(teamCriteria, currentTeamId, out formula), teamCriteria.Invert),
                Wielder.Criteria wielderCriteria => (_wielderChecker.Check(wielderCriteria, currentWielderId, out formula), wielderCriteria.Invert),
                MapEntity.Criteria mapEntityCriteria => (_mapEntityChecker.Check(mapEntityCriteria, currentMapEntityId, out formula), mapEntityCriteria.Invert),
                Global.Criteria globalCriteria => (_globalChecker.Check(globalCriteria, out formula), globalCriteria.Invert),
                Test.Criteria testCriteria => (_testChecker.Check(testCriteria, out formula), testCriteria.Invert),
                _ => throw new NotImplementedException("Missing implementation for target criteria: " + criteria.GetType().Name)
            };

            // A team check that returns true with Invert set yields false. The formula still
            // describes the raw, un-inverted comparison.
            return result.Item2
                ? !result.Item1
                : result.Item1;
        }
    }
}
