/*
 * Turns a team's currently selected preferences into numbers the AI scores with: a defensive
 * behavior multiplier, an offensive behavior multiplier and a list of weighted map entities. Each
 * part filters the selector state's entries by preference type and passes them to the predicament
 * validator's FilterByPriority with the Town building type. It then flattens the preferences that
 * come back.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using Behavior = SongsOfConquest.Common.Ai.Adventure.Preference.Behavior;

namespace SongsOfConquest.Common.Ai
{

    public class PreferenceDecisionInput : AbstractDecisionInputCache<int, PreferenceDecisionInput.Data>
    {
        public class Data
        {
            public readonly float DefensiveMultiplier;
            public readonly float OffenseMultiplier;
            public readonly (AdventureMapEntities Entity, float Weight)[] MapEntities;

            public Data(float defensiveMultiplier, float offenseMultiplier, (AdventureMapEntities Entity, float Weight)[] mapEntities )
            {
                DefensiveMultiplier = defensiveMultiplier;
                OffenseMultiplier = offenseMultiplier;
                MapEntities = mapEntities;
            }
        }
        
        [Inject] IPredicamentValidator _predicamentValidator;
        
        public PreferenceDecisionInput([NotNull] List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }

        /// <summary>
        /// The key here is a team id, and all three results come from that team's selector state.
        /// </summary>
        protected override Data Create(int teamId)
        {
            var team = AdventureFacade.Teams.Get(teamId);
            
            // Both multipliers and the entity list read the same entries array, so together they
            // reflect a single selection state.
            var defensiveMultiplier = GetBehaviorMultiplier(team, team.Ai.SelectorState.Entries, AiPlayerMood.Defensive);
            var offensiveMultiplier = GetBehaviorMultiplier(team, team.Ai.SelectorState.Entries, AiPlayerMood.Offensive);
            var mapEntities = GetMapEntities(team, team.Ai.SelectorState.Entries);
            
            return new Data(defensiveMultiplier, offensiveMultiplier,  mapEntities);
        }
         
        private float GetBehaviorMultiplier(ITeamState team, AiSelectorState.Entry[] entries, AiPlayerMood playerMood)
        {
            // Takes the largest multiplier among the matching behaviors, or 1.0 if none match. For
            // example, Defensive entries of 0.5 and 2.0 give 2.0.
            return _predicamentValidator
                .FilterByPriority(entries.Where(e => e.Preference.Type == Preference.PreferType.Behaviors),
                    team, ConvertTownBuildingType.Town, false)
                .SelectMany(p => p.Behaviors)
                .Where(b => b.AiPlayerMood == playerMood)
                .Select(b => b.ScoreMultiplier)
                .DefaultIfEmpty(1.0f).Max();
        }
        
        private (AdventureMapEntities Entity, float Weight)[] GetMapEntities(ITeamState team, AiSelectorState.Entry[] entries)
        {
            // There is no default here: with no building preferences the array is empty, and an
            // entity named by several preferences appears once for each mention.
            return _predicamentValidator
                .FilterByPriority(entries.Where(e => e.Preference.Type == Preference.PreferType.Buildings),
                    team, ConvertTownBuildingType.Town, false)
                .Where(p => p.Type == Preference.PreferType.Buildings)
                .SelectMany(p => p.Buildings)
                .Select(b => (b.Entity, b.ScoreMultiplier))
                .ToArray();
        }
    }
}
