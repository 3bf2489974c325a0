/*
 * Serializable market data: the artifact state ids on sale, plus power-level budget settings
 * exposed to the level editor.
 */
using System;
using Newtonsoft.Json;
using SongsOfConquest.LevelEditor;

namespace SongsOfConquest.Common.Entities.Adventure
{
   [Serializable]
   public class ArtifactMarketComponentOverridableData : IMapEntityComponentOverridableData
   {
      public int[] ArtifactsForSale;

      [LevelEditor("LevelEditor/ArtifactMarketComponentOverridableData/PowerLevelsWallet")]
      public int PowerLevelsWallet = 30;

      [LevelEditor("LevelEditor/ArtifactMarketComponentOverridableData/PowerLevelsPerRestock")]
      public int PowerLevelsPerRestock = 5;

      /// <summary>
      /// Passed as the per-item power limit to the restock logic; the default is -1.
      /// </summary>
      [LevelEditor("LevelEditor/ArtifactMarketComponentOverridableData/PowerLevelLimitOnItems")]
      public int PowerLevelLimitOnItems = -1;
   }
}
