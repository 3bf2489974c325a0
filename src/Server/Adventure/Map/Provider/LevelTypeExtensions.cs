/*
 * Sorts LevelType values into siege, walled-siege and battle groups, and lists every battle or
 * every non-battle type from the enum.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
  public static class LevelTypeExtensions
  {
    public static bool IsSiege(this LevelType type)
    {
      switch (type)
      {
        case LevelType.BattleTownSiege:
        case LevelType.BattleTownSiege_Walls:
        case LevelType.BorderSiege:
        case LevelType.BorderSiege_Walls:
          return true;
        default:
          return false;
      }
    }

    public static bool IsSiegeWithWalls(this LevelType type)
    {
      // Only BattleTownSiege_Walls counts here; BorderSiege_Walls is a siege but returns false.
      switch (type)
      {
        case LevelType.BattleTownSiege_Walls:
          return true;
        default:
          return false;
      }
    }
    public static bool IsBattle(this LevelType type)
    {
      // Every value except Adventure and Campaign is a battle type, so a newly added enum member
      // counts as a battle by default.
      switch (type)
      {
        case LevelType.Adventure:
        case LevelType.Campaign:
          return false;
        default:
          return true;
      }
    }

    public static LevelType[] GetAllBattleLevelTypes()
    {
      // Enum.GetValues orders by underlying value, which sets the order in which CommonLevelLoader
      // searches internal levels.
      return ((LevelType[])Enum.GetValues(typeof(LevelType))).Where(x => x.IsBattle()).ToArray();
    }

    public static LevelType[] GetAllAdventureLevelTypes()
    {
      return ((LevelType[])Enum.GetValues(typeof(LevelType))).Where(x => !x.IsBattle()).ToArray();
    }
  }
}
