/*
 * Shared rules for a pile of artifacts: interacting costs 0.5 and is always allowed with
 * InteractAndProceed, and the contained ids are read straight from the data.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
   public abstract class CommonArtifactCollectionComponent : AbstractAdventureMapEntityComponent<ArtifactCollectionComponentOverridableData, EmptyMapEntityComponentStaticData
         , IArtifactCollectionComponent>, IArtifactCollectionComponent
   {
      public override float GetInteractionCost(int interactorId)
      {
         return 0.5f;
      }

      public override MapEntityValidationResult CanInteract(int interactorId)
      {
         return new MapEntityValidationResult()
         {
            Result = MapEntityValidationResult.ResultType.InteractAndProceed
         };
      }

      /// <summary>
      /// Returns the data's own array, not a copy, so changes made through it alter the stored
      /// contents.
      /// </summary>
      public int[] ContainedArtifacts => OverridableData.ContainedArtifacts;
   }
}
