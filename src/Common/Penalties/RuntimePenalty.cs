/*
 * Holds the designer-editable settings for each kind of penalty and turns the chosen one into a
 * sortable payload. RuntimePenalty is a list of RuntimePenaltyData entries. Each entry keeps one
 * instance of every penalty kind, and the level editor shows only the one whose kind matches
 * PenaltyType. ExtractPenaltyData picks that instance, re-rolling a resource loss from a seed, and
 * wraps it in a RuntimePenaltyDataContainer with a sort key derived from the kind.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Penalties {
  /// <summary>
  /// Names up to nine troop slots as separate fields rather than a list; AmountOfHostiles starts at
  /// 1 for new instances.
  /// </summary>
  [Serializable]
  public class RuntimePenaltyCreateHostile {
    public TroopReference     Troop1;
    public TroopReference     Troop2;
    public TroopReference     Troop3;
    public TroopReference     Troop4;
    public TroopReference     Troop5;
    public TroopReference     Troop6;
    public TroopReference     Troop7;
    public TroopReference     Troop8;
    public TroopReference     Troop9;
    public int                AmountOfHostiles    = 1;
    public RuntimePenaltyHostileSpawnLocation SpawnLocation;
    public String             BattleMapName;
  }

  [Serializable]
  public class RuntimePenaltyCreateRandomHostile {
    /// <summary>
    /// New instances default to faction index 1, medium tier, a cost cap of 5000 and five troops.
    /// </summary>
    public FactionReference             Faction    = new FactionReference {FactionIndex = 1};
    public TroopTier  Tier       = TroopTier.Medium;
    public int        MaxCost    = 5000;
    public int        TroopCount = 5;
    public int        AmountOfHostiles = 1;
    public TroopUpgradeType MaxUpgradeType;
    public RuntimePenaltyHostileSpawnLocation SpawnLocation;
    public string             BattleMapName;
  }

  [Serializable]
  public class RuntimePenaltyDestroyOwnedBuilding {
    public AdventureMapEntities BuildingToDestroy;
    public bool DestroyAll;
    /// <summary>
    /// Amount is hidden in the level editor while DestroyAll is set.
    /// </summary>
    [LevelEditorHideIf("DestroyAll")]
    public int Amount = 1;
  }

  [Serializable]
  public class RuntimePenaltyLoseResource {
    public ResourceType Type;
    public MinMax       AmountMinMax;

    /// <summary>
    /// Reseeds Unity's global random generator, so the same seed yields the same amount, and later
    /// UnityEngine.Random calls continue from this seeded state. The draw is rounded to an integer
    /// and, for gold only, passed through RoundToNearestMultiplier(100).
    /// </summary>
    public RuntimePenaltyLoseResource Randomize(int randomSeed) {
      UnityEngine.Random.InitState(randomSeed);

      var penalty = new RuntimePenaltyLoseResource {Type = Type};
      var amount  = Mathf.RoundToInt(AmountMinMax.GetRandomValue());
      if (Type == ResourceType.Gold) {
        amount = amount.RoundToNearestMultiplier(100);
      }
      // The new instance stores a zero-width range with min and max equal, so readers of either
      // bound get the rolled amount, and the source range stays unchanged.
      penalty.AmountMinMax = new MinMax(amount, amount);

      return penalty;
    }
  }

  [Serializable]
  public class RuntimePenaltyReduceRecruitmentPool {
  public List<TroopReference> TroopsToReduce;
  public float                Percentage;
  }

  [Serializable]
  public class RuntimePenalty {
    public List<RuntimePenaltyData> PenaltyDataList = new List<RuntimePenaltyData>();
  }

  [Serializable]
  public class RuntimePenaltyData {
    [Header("Withdraws an amount of resources from a player")]
    [LevelEditorShowIf("PenaltyType", RuntimePenaltyType.LoseResource)]
    public RuntimePenaltyLoseResource ResourcePenalty = new RuntimePenaltyLoseResource();

    [Header("Destroys your owned buildings")]
    [LevelEditorShowIf("PenaltyType", RuntimePenaltyType.DestroyOwnedBuilding)]
    public RuntimePenaltyDestroyOwnedBuilding DestroyOwnedBuilding = new RuntimePenaltyDestroyOwnedBuilding();

    [Header("Create a specific hostile")]
    [LevelEditorShowIf("PenaltyType", RuntimePenaltyType.CreateHostile)]
    public RuntimePenaltyCreateHostile CreateHostile = new RuntimePenaltyCreateHostile();

    [Header("Create a random hostile")]
    [LevelEditorShowIf("PenaltyType", RuntimePenaltyType.CreateRandomHostile)]
    public RuntimePenaltyCreateRandomHostile CreateRandomHostile = new RuntimePenaltyCreateRandomHostile();

    [Header("Reduce recruitment pool")]
    [LevelEditorShowIf("PenaltyType", RuntimePenaltyType.ReduceRecruitmentPool)]
    public RuntimePenaltyReduceRecruitmentPool ReduceRecruitmentPool = new RuntimePenaltyReduceRecruitmentPool();

    /// <summary>
    /// Selects which of the fields above is used; the others stay populated but ExtractPenaltyData
    /// ignores them.
    /// </summary>
    public RuntimePenaltyType PenaltyType;

    public RuntimePenaltyDataContainer ExtractPenaltyData(int randomSeed) {
      object data           = null;
      // The sort key reserves a band of 100 per penalty kind. A kind whose enum value is 2 starts
      // at 200, and a resource loss adds its resource type's value, so keys of different kinds
      // stay apart only while those values are below 100.
      var    orderSettings  = (int) PenaltyType * 100;

      switch (PenaltyType) {
        case RuntimePenaltyType.LoseResource:
          var penaltyLoseResource = ResourcePenalty.Randomize(randomSeed);
          data = penaltyLoseResource;
          orderSettings += (int) penaltyLoseResource.Type;
          break;
        case RuntimePenaltyType.DestroyOwnedBuilding:
          // The stored instance itself goes into the container, so changes made through
          // PenaltyData reach this record; only the resource loss is a fresh object.
          data = DestroyOwnedBuilding;
          break;
        case RuntimePenaltyType.CreateHostile:
          data = CreateHostile;
          break;
        case RuntimePenaltyType.CreateRandomHostile:
          data = CreateRandomHostile;
          break;
        case RuntimePenaltyType.ReduceRecruitmentPool:
          data = ReduceRecruitmentPool;
          break;
        default:
          // A kind without a case here throws rather than producing an empty payload.
          throw new NotImplementedException("No json conversion for " + PenaltyType + "was found!");
      }

      return new RuntimePenaltyDataContainer(PenaltyType, data,orderSettings);
    }
  }

  public struct RuntimePenaltyDataContainer {
    public RuntimePenaltyType PenaltyType;
    public object       PenaltyData;
    public int          SortOrder;

    public RuntimePenaltyDataContainer(RuntimePenaltyType penaltyType, object penaltyData, int sortOrder) {
      PenaltyType = penaltyType;
      PenaltyData = penaltyData;
      SortOrder   = sortOrder;
    }
  }
}
