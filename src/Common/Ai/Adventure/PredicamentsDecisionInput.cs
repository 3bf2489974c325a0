/*
 * Computes, for each team, how much of each resource is left per turn after income pays the AI's
 * recurring expenses. It also checks whether any region the team currently occupies satisfies a
 * caller's condition. Create walks every ResourceType value and stores income minus recurring
 * expense, so the dictionary has an entry for each value, and an entry goes negative when expenses
 * exceed income. The region check tries the team's towns and settlements before its commanders and
 * stops at the first region that passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure {
  public class PredicamentsDecisionInput : AbstractDecisionInputCache<int, PredicamentsDecisionInput.Data> {
    //----------- Inject -----------
    [Inject] private ICommonAdventureFacade _adventureFacade;
    [Inject] private IFactionLookup _factionLookup;
    [Inject] private IAiTerrain _aiTerrain;
    [Inject] private IAiExpenses _expenses;

    public class Data {
      public Dictionary<ResourceType, int> TurnResourceSurplus { get; }

      public Data(Dictionary<ResourceType, int> turnResourceSurplus) {
        TurnResourceSurplus = turnResourceSurplus;
      }
    }

    public PredicamentsDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies) {
    }

    protected override Data Create(int teamId) {
      var team = _adventureFacade.Teams.Get(teamId);
      
      var turnResourceSurplus = new Dictionary<ResourceType, int>();
      foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType))) {
        // Example: gold income of 500 against a recurring gold expense of 650 stores a gold
        // surplus of -150.
        turnResourceSurplus.Add(resourceType, ResourceLeftAfterBuyingAllTroopsGeneratedEachRound(team, resourceType));
      }
      
      return new Data(turnResourceSurplus);
    }

    private int ResourceLeftAfterBuyingAllTroopsGeneratedEachRound(ITeamState team, ResourceType resourceType) {
      var resourceIncome = _adventureFacade.Teams.GetIncome(team.Id, resourceType).Amount;
      var costOfAllRecurringExpenses = CostOfAllRecurringExpenses(team);
      return resourceIncome - costOfAllRecurringExpenses.GetAmount(resourceType);
    }

    /// <summary>
    /// Builds a full Cost across all resource types from the expense source, and the caller reads
    /// back only the one resource it needs. As a result, each resource's surplus is computed from a
    /// freshly built Cost.
    /// </summary>
    private Cost CostOfAllRecurringExpenses(ITeamState team) {
      var cost = new Cost();
      foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType))) {
        cost.Append(resourceType, _expenses.GetExpense(team, resourceType, AiExpenseType.Recurring));
      }
      return cost;
    }

    public bool ValidateFromCurrentRegions(ITeamState team, Func<IRegion<AdventureRegionData>, bool> validate) {
      var towns = _adventureFacade.MapEntities.GetAllOwnedEntities(team.Id).Where(e => e.Category.IsTownOrSettlement());
      var commanders = _adventureFacade.Commanders.GetForTeam(team.Id, false, false);
      return ValidateFromTownsAndCommanders(towns, commanders, team, validate);
    }

    private bool ValidateFromTownsAndCommanders(IEnumerable<IMapEntity> towns, IEnumerable<ICommanderState> commanders, ITeamState teamState, Func<IRegion<AdventureRegionData>, bool> validate) {
      // Starts as false, so a team with no towns and no commanders returns false without validate
      // ever being called.
      var isValid = false;
      foreach (var town in towns) {
        isValid = ValidateFromEntity(town, validate);
        if (isValid) {
          break;
        }
      }
      
      // Commanders are checked only when no town region passed, so a passing town skips the
      // commander loop entirely.
      if (!isValid) {
        foreach (var comm in commanders) {
          isValid = ValidateFromCommander(comm, validate);
          if ( isValid ) {
            break;
          }
        }
      }
      
      return isValid;
    }

    private bool ValidateFromCommander(ICommanderState commander, Func<IRegion<AdventureRegionData>, bool> validate) {
      var region = _aiTerrain.GetRegion(commander, -1);
      return validate(region);
    }

    private bool ValidateFromEntity(IMapEntity entity, Func<IRegion<AdventureRegionData>, bool> validate) {
      var region = _aiTerrain.GetRegion(entity);
      return validate(region);
    }
  }
}
