/*
 * Client behaviour for a pile of artifacts. On interaction it shows a reward notification listing
 * the contained artifact types, sends the interaction result and then runs the base handling.
 * Before a visit it builds hover details from the details of each contained artifact.
 */
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class ClientArtifactCollectionComponent : CommonArtifactCollectionComponent, IClientMapEntityComponent
   {
      [Inject]
      private IMenuSystemManager _menuSystemManager;

      [Inject]
      private IArtifactLookup _artifactLookup;

      public override void Interact(int interactorId, UnityEngine.Vector2Int interactionPoint)
      {
         var commanderState = AdventureFacade.Commanders.Get(interactorId);
         // Each state id is looked up in the adventure facade and reduced to its artifact type,
         // since the notification takes types; an empty pile gives an empty array.
         var artifacts = OverridableData.ContainedArtifacts.Select(artifactId => AdventureFacade.Artifacts.Get(artifactId).Type).ToArray();
         _menuSystemManager.AdventureMenusystem.ShowRewardWorldNotification(commanderState.Id, artifacts);
         SendInteractionResult(interactorId, interactionPoint);
         base.Interact(interactorId, interactionPoint);
      }

      /// <summary>
      /// The details use the battle-loot name key and the source-of-power hint. The guarding,
      /// scouting and show-interaction values are copied unchanged from the payload, and each
      /// artifact's details are looked up by type with a null second argument.
      /// </summary>
      public override IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload)
      {
         var artifactDetails = OverridableData.ContainedArtifacts
            .Select(artifactId => _artifactLookup.GetDetails(AdventureFacade.Artifacts.Get(artifactId).Type, null)).ToArray();
         return new ArtifactPreVisitDetails()
         {
            NameKey = "Adventure/AdventurePostBattleMenu/BattleLoot",
            Hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower,
            IsGuarded = payload.IsGuarded,
            ScoutingDetailLevel = payload.ScoutingDetailLevel,
            ScoutingProviderKey = payload.ScoutingProvider,
            Artifacts = artifactDetails,
            ShowInteraction = payload.ShowInteraction,
         };
      }
   }
}
