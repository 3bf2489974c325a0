/*
 * Decides whether a team meets a predicament by switching on its type. Bank, income and troop-cost
 * checks compare one team figure against the predicament's IsValid test. Map checks compute a
 * value from the regions around each owned town or settlement, then around each commander, and
 * succeed at the first starting region whose value passes. Only regions that at least one of the
 * team's commanders finds relevant for exploration are counted. The adventure facade and AI
 * terrain are optional injections, while the faction lookup is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Regions;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
  public class PredicamentValidator : IPredicamentValidator
  {
    /// <summary>
    /// Supplies income, troop income, owned entities and commanders; the bank check does not use
    /// it.
    /// </summary>
    [InjectOptional]
    private ICommonAdventureFacade _adventureFacade;

    /// <summary>
    /// Maps towns and commanders to regions and selects the nearby regions that both map checks
    /// read.
    /// </summary>
    [InjectOptional]
    private IAiTerrain _aiTerrain;

    [Inject]
    private IFactionLookup _factionLookup;

    public bool Validate(IPredicament predicament, ITeamState team)
    {
      // Each predicament type maps to exactly one check, and any other value throws
      // ArgumentOutOfRangeException, so a new type needs its own case here.
      return predicament.Type switch
      {
        Predicament.PredicamentType.ResourceOnMap => ValidateResourceOnMap(predicament, team),
        Predicament.PredicamentType.MapEntityOnMap => ValidateMapEntityOnMap(predicament, team),
        Predicament.PredicamentType.ResourceIncome => ValidateResourceIncome(predicament, team),
        Predicament.PredicamentType.TroopIncomeInResourceCost => ValidateTroopIncome(predicament, team),
        Predicament.PredicamentType.ResourceIncomeLeftIfTroopsAreBoughtEachTurn => ValidateResourceIncomeLeftIfTroopsAreBoughtEachTurn(predicament, team),
        Predicament.PredicamentType.ResourceInBank => ValidateResourceInBank(predicament, team),
        _ => throw new ArgumentOutOfRangeException()
      };
    }

    private bool ValidateResourceInBank(IPredicament predicament, ITeamState team)
    {
      // Uses the amount currently stored, not income.
      var resource = team.Resources.GetResource(predicament.ResourceType);
      return predicament.IsValid(resource.Amount);
    }

    /// <summary>
    /// Income minus the per-turn cost of buying the troop income. For example, 10 gold income and
    /// two troop entries whose base costs are 3 gold each give 10 - 6 = 4, which is what IsValid
    /// sees.
    /// </summary>
    private bool ValidateResourceIncomeLeftIfTroopsAreBoughtEachTurn(IPredicament predicament, ITeamState team)
    {
      var income = _adventureFacade.Teams.GetIncome(team.Id, predicament.ResourceType);
      // Each item from GetTroopIncome adds its faction base cost in the predicament's resource;
      // resources the cost does not include add their GetAmount result for that type.
      int troopIncomeCost = _adventureFacade.Teams
        .GetTroopIncome(team.Id)
        .Sum(tr => _factionLookup.GetBaseTroopCost(tr).GetAmount(predicament.ResourceType));
      return predicament.IsValid(income.Amount - troopIncomeCost);
    }

    private bool ValidateTroopIncome(IPredicament predicament, ITeamState team)
    {
      // Counts only the cost of the troop income and ignores how much income the team has.
      int troopIncomeCost = _adventureFacade.Teams
        .GetTroopIncome(team.Id)
        .Sum(tr => _factionLookup.GetBaseTroopCost(tr).GetAmount(predicament.ResourceType));
      return predicament.IsValid(troopIncomeCost);
    }

    private bool ValidateResourceIncome(IPredicament predicament, ITeamState team)
    {
      var resource = _adventureFacade.Teams.GetIncome(team.Id, predicament.ResourceType);
      return predicament.IsValid(resource.Amount);
    }

    private bool ValidateMapEntityOnMap(IPredicament predicament, ITeamState team)
    {
      // Towns and settlements are tested before commanders in ValidateFromNearbyRegions, so a
      // passing town region ends the search early.
      var towns = _adventureFacade.MapEntities.GetAllOwnedEntities(team.Id).Where(e => e.Category.IsTownOrSettlement());
      var commanders = _adventureFacade.Commanders.GetForTeam(team.Id);
      return ValidateFromNearbyRegions(towns, commanders, team, region =>
      {
        var count = CountMapEntitiesInRegion(predicament, region, commanders, team);
        return predicament.IsValid(count);
      });
    }

    private bool ValidateResourceOnMap(IPredicament predicament, ITeamState team)
    {
      var towns = _adventureFacade.MapEntities.GetAllOwnedEntities(team.Id).Where(e => e.Category.IsTownOrSettlement());
      var commanders = _adventureFacade.Commanders.GetForTeam(team.Id);
      return ValidateFromNearbyRegions(towns, commanders, team, region =>
      {
        // This is an estimated reward value rather than a count of entities.
        var count = CalculateRegionValue(predicament, region, commanders, team);
        return predicament.IsValid(count);
      });
    }

    private bool ValidateFromNearbyRegions(IEnumerable<IMapEntity> towns, IEnumerable<ICommanderState> commanders, ITeamState teamState, Func<IRegion<AdventureRegionData>, bool> predicamentMet)
    {
      // Stays false when there are no towns and no commanders, so a team with neither fails every
      // map predicament.
      var predicamentFulfilled = false;
      foreach (var town in towns)
      {
        var playerTownRegion = _aiTerrain.GetRegion(town);
        predicamentFulfilled = predicamentMet(playerTownRegion);
        if (predicamentFulfilled)
          break;
      }

      // Commander regions are visited only when no town region passed, and the loop stops at the
      // first region that passes.
      if (!predicamentFulfilled)
      {
        foreach (var commander in commanders)
        {
          var playerTownRegion = _aiTerrain.GetRegion(commander);
          predicamentFulfilled = predicamentMet(playerTownRegion);
          if (predicamentFulfilled)
            break;
        }
      }

      return predicamentFulfilled;
    }

    /// <summary>
    /// Adds the average of the min/max amount of every matching resource reward near the region. A
    /// plain resource reward matches only its own type, and a random exotic reward counts whenever
    /// the predicament's resource is exotic. For example, one chest giving 4–8 gold and one giving
    /// 2–4 gold add 6 + 3 = 9.
    /// </summary>
    private int CalculateRegionValue(IPredicament predicament, IRegion<AdventureRegionData> region, ICommanderState[] commanders, ITeamState team)
    {
      int valueSum = 0;
      // With an empty commander array the relevance filter rejects every region, so the value is
      // 0, which IsValid may still accept.
      _aiTerrain.SelectNearbyRegions(region, team.Id, (r, aiTerrain) => commanders.Any(c => aiTerrain.IsRegionRelevantForExploration(c, r))).ForEach(r =>
      {
        r.Data.Entities.ForEach(kvp =>
        {
          var entity = kvp.Value.Entity;
          // Entities without a reward-on-interact component add nothing, and DefaultIfEmpty makes
          // a component with no matching rewards add 0.
          if (entity != null && entity.TryGetComponent(out IRewardOnInteractComponent _interact))
          {
            valueSum += _interact.Reward.RewardDataList
              .Where(reward =>
                reward.RewardType switch
                {
                  RuntimeRewardType.Resource => reward.ResourceReward.Type == predicament.ResourceType,
                  RuntimeRewardType.RandomExoticResource => predicament.ResourceType.IsExotic(),
                  _ => false
                })
              .Select(reward => reward.ResourceReward.AmountMinMax.average)
              .DefaultIfEmpty()
              .Sum();
          }
        });
      });
      return valueSum;
    }

    private int CountMapEntitiesInRegion(IPredicament predicament, IRegion<AdventureRegionData> region, ICommanderState[] commanders, ITeamState team)
    {
      // Uses the same commander-relevance rule as CalculateRegionValue, written as a loop that
      // stops at the first commander that finds the region relevant.
      return _aiTerrain.SelectNearbyRegions(region, team.Id, (r, aiTerrain) =>
        {
          var relevant = false;
          foreach (var c in commanders)
          {
            if (aiTerrain.IsRegionRelevantForExploration(c, r))
            {
              relevant = true;
              break;
            }
          }
          return relevant;
        })
        .Sum(r => r.Data.Entities.Count(kvp => kvp.Value.Entity.TryGetAdventureMapEntity(out var me) && me == predicament.MapEntity));
    }
  }
}
