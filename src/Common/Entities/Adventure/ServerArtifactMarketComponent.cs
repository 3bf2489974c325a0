/*
 * Server artifact market that fills its own stock at the start of the game. If the market holds
 * nothing and the turn is 0, Initialize asks the restock system which artifact types fit the
 * wallet and item limit. It then creates and registers an artifact state for each type, stores
 * their ids as the stock, and keeps the leftover budget in the wallet.
 */
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Adventure;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class ServerArtifactMarketComponent : CommonArtifactMarketComponent, IServerMapEntityComponent
   {
      [Inject]
      private IServerAdventureFacade _adventureFacade;

      [Inject]
      private IArtifactLookup _artifactLookup;

      [Inject]
      private IClientSettings _clientSettings;

      [Inject]
      private IGameConfig _gameConfig;

      /// <summary>
      /// Stocking runs only for an empty market on turn 0; a market with stock set in the editor,
      /// or one initialised on a later turn, keeps its data as it is.
      /// </summary>
      public override void Initialize()
      {
         if (OverridableData.ArtifactsForSale.Length == 0 && _adventureFacade.Teams.CurrentTurn == 0)
         {
            var artifactRestock = ArtifactMarketsReactiveSystem.GetArtifactsForRestocking(
               ArtifactsForSale,
               PowerLevelsWallet,
               PowerLevelLimitOnItems,
               AdventureFacade,
               _artifactLookup,
               _clientSettings.Debug.ContentProfile,
               _gameConfig,
               this,
               initialStocking: true);

            (var availableArtifacts, var remainingPowerLevels) = artifactRestock;
            var artifactsList = new System.Collections.Generic.List<int>();
            foreach (var artifact in availableArtifacts)
            {
               // Each artifact type becomes a new state added to the facade; the market keeps the
               // state ids, not the types.
               var artifactState = _adventureFacade.Artifacts.Create(artifact, -1);
               _adventureFacade.Artifacts.Add(artifactState);
               artifactsList.Add(artifactState.Id);
            }
            OverridableData.ArtifactsForSale = artifactsList.ToArray();
            // Example: if the restock returns 5 remaining power levels, the wallet becomes 5.
            OverridableData.PowerLevelsWallet = remainingPowerLevels;
         }
         // Three of the injected services are cleared here, so Initialize must run only once; a
         // second call would dereference the null facade in its first check.
         _adventureFacade = null;
         _artifactLookup = null;
         _clientSettings = null;
      }

      public void HandleInteractResult(int interactorId, IMapEntityResult result)
      {
      }

      public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
      {
      }
   }
}
