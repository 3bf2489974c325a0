/*
 * Picks a team's AI preferences for a game phase. It gathers the plan suggestions of the scheme's
 * entries for that phase, keeps the plans whose selection predicaments all validate, and picks one
 * of them at random. The chosen plan is expanded into selector entries that pair each preference
 * with its entry's prioritize-if predicaments. A selection is reported as new only when its
 * preference sequence differs from the team's current selector state. One Random instance is
 * shared by all picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Gamestate;
using UnityEngine.Assertions;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
  public class PreferenceSelector : IPreferenceSelector
  {
    [Inject] private IFactionLookup _factionLookup;
    [Inject] private IPredicamentValidator _validator;
    private Random rnd = new Random();

    public bool TrySelectNewPreferences(ITeamState teamState, IAiScheme scheme, AiGamePhase phase,
      out AiSelectorState.Entry[] entries)
    {
      // A null scheme falls back to the faction's own scheme, the same one the two-argument
      // overload passes.
      var suggestedPlans = (scheme ?? _factionLookup.GetFaction(teamState.FactionIndex).AiScheme)
        .Entries
        .Where(e => e.Phase == phase)
        .SelectMany(e => e.PlanSuggestions);
      // A phase with no suggestions yields an empty array and false without consulting the current
      // state.
      if (suggestedPlans.Any())
      {
        entries = ScoreSelectAndFilter(teamState, suggestedPlans)
          .ToArray();
        // When no plan qualifies, entries is empty; this returns false if the current state is
        // also empty and true if it held preferences.
        return !IsSame(teamState, entries);
      }

      entries = Array.Empty<AiSelectorState.Entry>();
      return false;
    }

    private IEnumerable<AiSelectorState.Entry> ScoreSelectAndFilter(ITeamState teamState, IEnumerable<AiGamePlanSpecification> suggestedPlans)
    {
      // The filter is lazy, so Any, Count and ElementAt each run the predicament checks again.
      var filteredPlans = suggestedPlans.Where(p =>
        AreAllPredicamentsFulfilled(p, teamState));

      if (filteredPlans.Any())
      {
        var winner = PickRandom(filteredPlans);
        if (winner == null)
          return Enumerable.Empty<AiSelectorState.Entry>();
        
        return CreatePreferences(winner);
      }

      return Enumerable.Empty<AiSelectorState.Entry>();
    }

    /// <summary>
    /// Keeps positive scores, groups them rounded to two decimals and picks at random within the
    /// top group. For example, 0.504 and 0.498 both round to 0.5 and tie. Returns null when no
    /// score is positive.
    /// </summary>
    private AiGamePlanSpecification PickWinner(IEnumerable<(float, AiGamePlanSpecification)> scoredPlans)
    {
      AiGamePlanSpecification winner = null;
      if (scoredPlans.Any(p => p.Item1 > 0f))
      {
        var plans = scoredPlans
          .Where(p => p.Item1 > 0f)
          .GroupBy(s => Math.Round(s.Item1, 2))
          .OrderByDescending(g => g.Key)
          .First();
        
        int winnerIndex = rnd.Next(plans.Count());
        winner = plans.ElementAt(winnerIndex).Item2;
      }

      return winner;
    }
    
    /// <summary>
    /// Same grouping as PickWinner without its guard: at least one positive score is required,
    /// because First throws on an empty sequence.
    /// </summary>
    private AiGamePlanSpecification PickHighestScore(IEnumerable<(float, AiGamePlanSpecification)> scoredPlans)
    {
      var plans = scoredPlans
        .Where(p => p.Item1 > 0f)
        .GroupBy(s => Math.Round(s.Item1, 2))
        .OrderByDescending(g => g.Key)
        .First();
        
      int winnerIndex = rnd.Next(plans.Count());
      return plans.ElementAt(winnerIndex).Item2;
    }

    private AiGamePlanSpecification PickRandom(IEnumerable<AiGamePlanSpecification> plans)
    {
      // Picks a uniform index in [0, count); the caller checks that the sequence is not empty.
      var winnerIndex = rnd.Next(plans.Count());
      return plans.ElementAt(winnerIndex);
    }

    private IEnumerable<AiSelectorState.Entry> CreatePreferences(AiGamePlanSpecification plan)
    {
      // Each preference of each plan entry becomes one selector entry carrying that entry's
      // prioritize-if predicaments.
      return plan.Entries.SelectMany(e =>
        e.Preferences.Select(p =>
          new AiSelectorState.Entry(p.CreatePreference(), e.PrioritizeIf.Select(prio => prio.CreatePredicament()))));
    }

    public bool TrySelectNewPreferences(ITeamState teamState, AiGamePhase phase, out AiSelectorState.Entry[] preferences)
    {
      var scheme = _factionLookup.GetFaction(teamState.FactionIndex).AiScheme;
      return TrySelectNewPreferences(teamState, scheme, phase, out preferences);
    }

    private bool IsSame(ITeamState teamState, AiSelectorState.Entry[] selected)
    {
      // Compares preferences in order using their default equality, so the same set in a different
      // order counts as a change.
      return teamState.Ai.SelectorState.Entries.Select(p => p.Preference).SequenceEqual(selected.Select(s => s.Preference));
    }

    /// <summary>
    /// A null plan or one with no selection predicaments is always allowed.
    /// </summary>
    private bool AreAllPredicamentsFulfilled(AiGamePlanSpecification plan, ITeamState teamState)
    {
      var allowedToBeSelected = true;
      if (plan != null && plan.CanBeSelectedIf.Any())
      {
        // Every predicament must pass. For example, 2 passes out of 3 conditions gives 2 != 3, so
        // the plan is rejected.
        allowedToBeSelected = CountFulfilledPredicaments(teamState, plan) == plan.CanBeSelectedIf.Count;
      }

      return allowedToBeSelected;
    }

    private int CountFulfilledPredicaments(ITeamState teamState, AiGamePlanSpecification plan)
    {
      var fulFilledCount = 0;
      foreach (var predicamentSpecification in plan.CanBeSelectedIf)
      {
        if (_validator.Validate(predicamentSpecification, teamState))
        {
          fulFilledCount++;
        }
      }

      return fulFilledCount;
    }
  }
}
