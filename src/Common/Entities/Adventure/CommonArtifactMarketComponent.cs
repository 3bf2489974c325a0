/*
 * Shared market logic over the overridable data. The budget, restock amount and per-item limit are
 * exposed as properties, and the for-sale list is changed by building a new array each time.
 * Interacting costs nothing and stops the interactor at the market.
 */
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public abstract class CommonArtifactMarketComponent : AbstractAdventureMapEntityComponent<ArtifactMarketComponentOverridableData, EmptyMapEntityComponentStaticData
         , IArtifactMarketComponent>, IArtifactMarketComponent
   {
      public int PowerLevelsWallet
      {
         get => OverridableData.PowerLevelsWallet;
         set => OverridableData.PowerLevelsWallet = value;
      }

      public int PowerLevelsPerRestock => OverridableData.PowerLevelsPerRestock;

      public IEnumerable<int> ArtifactsForSale => OverridableData.ArtifactsForSale;

      public int PowerLevelLimitOnItems => OverridableData.PowerLevelLimitOnItems;

      /// <summary>
      /// Appends in order and keeps duplicates: [3,5] plus (5,7) gives [3,5,5,7]. ArtifactsForSale
      /// must not be null, because the List constructor rejects null.
      /// </summary>
      public void AddArtifactsForSale(params int[] artifacts)
      {
         var list = new List<int>(OverridableData.ArtifactsForSale);
         list.AddRange(artifacts);
         OverridableData.ArtifactsForSale = list.ToArray();
      }

      /// <summary>
      /// Removes every occurrence of each given id: [3,5,5,7] minus (5) gives [3,7]. Ids that are
      /// not on sale are ignored.
      /// </summary>
      public void RemoveArtifacts(params int[] artifactsToRemove)
      {
         var list = new List<int>(OverridableData.ArtifactsForSale);
         list.RemoveAll(artifactId => artifactsToRemove.Contains(artifactId));
         OverridableData.ArtifactsForSale = list.ToArray();
      }

      public override float GetInteractionCost(int interactorId)
      {
         return 0f;
      }

      /// <summary>
      /// InteractAndStop here, unlike the artifact pile's InteractAndProceed.
      /// </summary>
      public override MapEntityValidationResult CanInteract(int interactorId)
      {
         return new MapEntityValidationResult()
         {
            Result = MapEntityValidationResult.ResultType.InteractAndStop
         };
      }
   }
}
