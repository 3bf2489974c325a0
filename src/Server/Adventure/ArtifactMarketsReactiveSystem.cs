using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using UnityEngine;
using SongsOfConquest.Common.Entities;


namespace SongsOfConquest.Server.Adventure
{
    /// <summary>
    /// Restocks every artifact market once every 5 rounds. The counter is per instance, so all
    /// markets restock together.
    /// </summary>
    public class ArtifactMarketsReactiveSystem : SongsOfConquest.Server.ServerSystem.AbstractReactiveSystem
    {
        private int _roundsUntilRestocking = 5;

        private readonly IServerAdventureFacade _adventureFacade;
        private readonly IServerCommandProcessor _commandProcessor;
        private readonly IArtifactLookup _artifactLookup;
        private readonly IClientSettings _clientSettings;
        private readonly IGameConfig _gameConfig;

        public ArtifactMarketsReactiveSystem(
            IServerAdventureFacade adventureFacade,
            IServerCommandProcessor commandProcessor,
            IArtifactLookup artifactLookup,
            IClientSettings clientSettings,
            IGameConfig gameConfig)
        {
            _adventureFacade = adventureFacade;
            _commandProcessor = commandProcessor;
            _artifactLookup = artifactLookup;
            _clientSettings = clientSettings;
            _gameConfig = gameConfig;
        }

        public override void HandleResponseExecuted(ICommandResponse response)
        {
            switch(response)
            {
                case EndAdventureTurnCommand.Response endAdventureTurnCommandResponse:
                    HandleEndAdventureTurnCommand(endAdventureTurnCommandResponse);
                    break;
            }
        }

        #region Handle commands

        private void HandleEndAdventureTurnCommand(EndAdventureTurnCommand.Response response)
        {
            // Only the end of the last turn in a round counts. Other turn ends leave the counter
            // alone.
            if(!response.IsNewRound)
                return;

            var markets = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<IArtifactMarketComponent>();

            // Decrement round counter
            _roundsUntilRestocking--;

            // Check if it's time to restock
            if(_roundsUntilRestocking <= 0)
            {
                // Restock every market
                foreach(var market in markets)
                    RestockMarket(market);

                // Restart the round counter
                _roundsUntilRestocking = 5;
            }
        }

        #endregion

        #region Internal logic

        private void RestockMarket(IMapEntity artifactMarket)
        {
            // Unspent budget carries over. For example, a wallet of 3 plus 10 per restock gives 13
            // to spend.
            var marketComponent = artifactMarket.GetComponent<IArtifactMarketComponent>();

            // Get leftover coins and add restock rate to it
            int walletValue = marketComponent.PowerLevelsWallet + marketComponent.PowerLevelsPerRestock;

            // Choose the artifacts to restock with the available wallet
            var (artifactsToRestock, leftOverCoin) = ArtifactMarketsReactiveSystem.GetArtifactsForRestocking(
                marketComponent.ArtifactsForSale,
                walletValue,
                marketComponent.PowerLevelLimitOnItems,
                _adventureFacade,
                _artifactLookup,
                _clientSettings.Debug.ContentProfile,
                _gameConfig,
                marketComponent
            );

            // Issue the restock command
            if(artifactsToRestock.Any())
            {
                // Request is sent only when something was picked. The wallet update below is
                // always sent, even when nothing was bought.
                _commandProcessor.ProcessServerRequest(new CreateArtifactCommand.Request(
                    artifactsToRestock.ToArray(),
                    artifactMarket.Id
                ));
            }

            // Update power value
            _commandProcessor.ProcessServerRequest(new SongsOfConquest.Common.Entities.Adventure.SetArtifactMarketWalletCommand.Request()
            {
                MapEntityId = artifactMarket.Id,
                NewWalletValue = leftOverCoin,
            });
        }

        /// <summary>
        /// Spends the wallet on random artifacts that are not already on sale and are not repeated.
        /// It returns the picks and the remaining power. The remainder can be negative, because the
        /// last pick may cost more than was left. For example, with 4 left, a level-6 pick leaves
        /// -2, and that is saved as the next wallet.
        /// </summary>
        public static (IEnumerable<ArtifactTypes>, int) GetArtifactsForRestocking(
            IEnumerable<int> existingArtifactIds, 
            int currentWalletValue, 
            int powerLevelLimitOnItems, 
            ICommonAdventureFacade adventureFacade, 
            IArtifactLookup lookup, 
            ContentProfileType contentProfile, 
            IGameConfig gameConfig,
            IArtifactMarketComponent artifactMarketComponent,
            bool initialStocking = false)
        {
            int power = currentWalletValue;

            // Look up the artifacts currently on sale
            var existingArtifacts = existingArtifactIds.Select(id => adventureFacade.Artifacts.Get(id)).ToArray();

            List<ArtifactTypes> artifactsForRestocking = new List<ArtifactTypes>();
            // At most one artifact of power 15 or more per market. If one is on sale, every other
            // one that powerful is excluded.
            bool hasPowerfulArtifact = existingArtifacts.Any(a => lookup.GetPowerLevel(a.Type) >= 15);

            // On initial stocking, the first two picks come from artifacts of power 10 or lower.
            int guaranteedLowPowerArtifacts = initialStocking ? 2 : 0;

            // Collect the artifacts that can be chosen for restocking
            var valuableArtifacts = lookup.GetAll()
                .Where(add => {
                    if(!lookup.IsAvailable(add))
                        return false;

                    // Unlisted are ignored
                    if(add.Category == Common.ArtifactCategory.Unlisted)
                        return false;

                    // Limit powerful artifacts per shop
                    if(hasPowerfulArtifact && lookup.GetPowerLevel(add) >= 15)
                        return false;

                    // Limit artifacts above the shop's power level limit
                    if(powerLevelLimitOnItems > 0 && lookup.GetPowerLevel(add) > powerLevelLimitOnItems)
                        return false;

                    // All other artifacts are included
                    return true;
                })
                .Select(add => (ArtifactTypes) add.Id)
                .Where(at => existingArtifacts.All(a => a.Type != at))
                .ToList();

            // Stops when the budget reaches 0 or below, or when no candidates remain.
            while(power > 0 && valuableArtifacts.Count > 0)
            {
                // The list of artifacts we're choosing from.
                List<ArtifactTypes> options = valuableArtifacts;

                // On initial stocking, the first picks are guaranteed to be low-power artifacts.
                if(guaranteedLowPowerArtifacts > 0)
                {
                    guaranteedLowPowerArtifacts--;

                    // Our pool for choice is artifacts of power level 10 or lower
                    options = options
                        .Where(at => lookup.GetPowerLevel(at) <= 10)
                        .ToList();

                    // If we have no such artifact, fall back to picking the
                    // standard way without hitting the infinite loop.
                    if(options.Count == 0) {
                        Debug.LogWarning($"Found no artifacts below power level {10} to choose from for initial low power artifacts for artifact market");
                        // The guarantee is dropped entirely, and the loop retries with the full
                        // pool.
                        guaranteedLowPowerArtifacts = 0;
                        continue;
                    }
                }

                // Pick a random artifact out of the options. Note that we do not
                // need to check for empty list because we always continue
                // before giving an empty list to Random.
                ArtifactTypes chosen = options.Random();

                // Add it to our artifact list.
                artifactsForRestocking.Add(chosen);
                // Power levels are assumed positive. A zero or negative level would never drain
                // the budget, and the loop would run until the candidate list was empty.
                power -= lookup.GetPowerLevel(chosen);

                // Remove the element from the main list we are choosing from
                // since we don't want duplicates.
                valuableArtifacts.Remove(chosen);
            }

            // Scrolls are added outside the budget and outside the duplicate check.
            TryAddTownPortalScrolls(gameConfig, adventureFacade, artifactMarketComponent, artifactsForRestocking);

            return (artifactsForRestocking, power);
        }

        private static void TryAddTownPortalScrolls(IGameConfig gameConfig, ICommonAdventureFacade adventureFacade, IArtifactMarketComponent artifactMarket, List<ArtifactTypes> list)
        {
            int scrollRestockRate = gameConfig.GetValue<int>("artifactMarkets.townPortalScroll.restockRate", 0);
            // Counts the scrolls already on sale, so the total stays at or under the cap.
            int existingTownPortals = artifactMarket.ArtifactsForSale.Count(x => adventureFacade.Artifacts.GetDataFor(adventureFacade.Artifacts.Get(x)).Id == (int)ArtifactTypes.TownPortalScroll);
            int maxScrolls = gameConfig.GetValue<int>("artifactMarkets.townPortalScroll.maxCount", 1);
            // For example, a rate of 2, a cap of 3 and 2 on sale add 1. If the cap is already
            // reached or exceeded, the result is 0 or below and nothing is added.
            int scrollCountToAdd = Mathf.Min(scrollRestockRate, maxScrolls - existingTownPortals);
            if (scrollCountToAdd <= 0)
            {
                return;
            }
            for (int i = 0; i < scrollCountToAdd; i++)
            {
                list.Add(ArtifactTypes.TownPortalScroll);
            }
        }

        #endregion

    }
}
