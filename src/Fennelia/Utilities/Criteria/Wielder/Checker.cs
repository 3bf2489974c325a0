/*
 * Answers questions about wielders for one criterion. Check resolves the scope to a commander and
 * places it in a cache list. CheckCached then computes the asked quantity and hands it to Compare
 * against the criterion's text value. The cache is cleared before and after each call, so it holds
 * commanders only while one check runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine.Scripting;

namespace Fennelia.Utilities.Criteria.Wielder
{
    [Preserve]
    public class Checker : IChecker
    {
        private readonly ICommanderProvider _wielderProvider;
        private readonly IArtifactProvider _artifactProvider;
        private readonly ITroopProvider _troopProvider;
        private readonly ITroopLookup _troopLookup;
        private readonly IGameCriteriaVariableManager _gameCriteriaVariableManager;
        /// <summary>
        /// CheckCached reads the wielders selected by Check from this list instead of taking them
        /// as a parameter.
        /// </summary>
        private readonly List<ICommanderState> _wielderCache = new List<ICommanderState>();

        public Checker(
            ICommanderProvider wielderProvider, 
            IArtifactProvider artifactProvider, 
            ITroopProvider troopProvider, 
            ITroopLookup troopLookup,
            IGameCriteriaVariableManager gameCriteriaVariableManager)
        {
            _wielderProvider = wielderProvider;
            _artifactProvider = artifactProvider;
            _troopProvider = troopProvider;
            _troopLookup = troopLookup;
            _gameCriteriaVariableManager = gameCriteriaVariableManager;
        }

        public bool Check(Criteria criteria, int currentWielderId, out string formula)
        {
            _wielderCache.Clear();
            switch (criteria.scope)
            {
                case Scopes.Specific:
                    // Single throws when no commander, or more than one, has the given reference.
                    _wielderCache.Add(_wielderProvider.Commanders.Single(wielder => wielder.Reference == criteria.scopeValue));
                    break;
                case Scopes.Current:
                    // Single also throws when the current wielder id matches no commander.
                    _wielderCache.Add(_wielderProvider.Commanders.Single(wielder => wielder.Id == currentWielderId));
                    break;
                default:
                    throw new NotImplementedException($"Missing implementation for scope: {criteria.scope}");
            }

            var result = CheckCached(criteria, out formula);
            _wielderCache.Clear();
            return result;
        }

        private bool CheckCached(Criteria criteria, out string formula)
        {
            switch (criteria.question)
            {
                case Questions.WielderArmyValue:
                    // Sums the normalized cost of every troop whose ParentId is the commander's
                    // id: troops costing 10 and 15 give 25.
                    var armyValue = _wielderCache.Sum(commander => _troopProvider.Troops
                            .Where(x => x.ParentId == commander.Id)
                            .Sum(x => _troopLookup.GetDefinition(x.Reference).Cost.GetNormalizedValue()));

                    return ComparisonsExtensions.Compare(criteria.comparison, armyValue, criteria.value, out formula);

                case Questions.SkillCount:
                    // Counts commanders that have the skill, so with one cached commander the
                    // result is 0 or 1, not a skill rank.
                    var skillCount = _wielderCache.Count(commander => commander.Skills.Contains(criteria.skillReference));
                    return ComparisonsExtensions.Compare(criteria.comparison, skillCount, criteria.value, out formula);

                case Questions.EquippedArtifactCount:
                    // Only artifacts owned by the commander that are both enabled and equipped,
                    // and of the requested type, are counted.
                    var equippedArtifactCount = _wielderCache.Sum(wielder => _artifactProvider.Artifacts
                        .Where(artifact => artifact.OwnerId == wielder.Id)
                        .Where(artifact => artifact.IsEnabled && artifact.IsEquipped)
                        .Count(artifact => artifact.Type == criteria.artifactReference));

                    return ComparisonsExtensions.Compare(criteria.comparison, equippedArtifactCount, criteria.value, out formula);

                case Questions.Level:
                    // Max is safe here because Check always caches exactly one commander before
                    // calling CheckCached.
                    var level = _wielderCache.Max(commander => commander.Level);
                    return ComparisonsExtensions.Compare(criteria.comparison, level, criteria.value, out formula);

                case Questions.GameCriteriaVariable:
                    var criteriaFormulas = new StringBuilder();
                    // All stops at the first failing commander, so later formulas are not
                    // appended. A never-set variable is created at 0, so GreaterOrEqual against
                    // "0" passes.
                    var result = _wielderCache.All(commander =>
                    {
                        var variable = _gameCriteriaVariableManager.Get(criteria.identifier, commander.Reference);
                        var compare = ComparisonsExtensions.Compare(criteria.comparison, variable?.value, criteria.value, out string variableFormula);
                        criteriaFormulas.AppendLine(variableFormula);
                        return compare;
                    });
                    formula = criteriaFormulas.ToString();
                    return result;

                default:
                    throw new NotImplementedException($"Missing implementation for wielder question: {criteria.question}");
            }
        }

    }
}
