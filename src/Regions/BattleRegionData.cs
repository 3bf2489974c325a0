/*
 * Battle data for one region: map entities and troops, each keyed by its id so that it is listed
 * once.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Regions {
  public class BattleRegionData {
    public Dictionary<int, MapEntityRegionData>   Entities = new Dictionary<int, MapEntityRegionData>();
    public Dictionary<int, IBattleTroopState> Troops  = new Dictionary<int, IBattleTroopState>();
  }
}
