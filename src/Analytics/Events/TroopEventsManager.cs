/*
 * Turns troop purchases and upgrades into analytics events. Purchase and Upgrade each look up the
 * troop definition and the current map, then send one minor event whose text fields are values
 * converted with ToString. TryCollectAllFromGame drives either method through the ITroopEvents
 * interface. It walks every human team's per-round statistics, sums troop sizes per game phase and
 * troop reference, and reports each sum once. It stops after a configurable number of events, and
 * purchases and upgrades are gathered in separate passes, each with its own cap.
 */
using System.Linq;
using Fennelia.Analytics;
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace Analytics.Events
{
    /// <summary>
    /// Instance methods rely on the three injected services; the collection helpers are static and
    /// use only their parameters.
    /// </summary>
    public class TroopEventsManager : ITroopEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly ITroopLookup _troopLookup;
        private readonly AnalyticsUtilities _utilities;

        public TroopEventsManager(ILavaAnalytics lavaAnalytics, ITroopLookup troopLookup,
            AnalyticsUtilities utilities)
        {
            _lavaAnalytics = lavaAnalytics;
            _troopLookup = troopLookup;
            _utilities = utilities;
        }

        /// <summary>
        /// Sends the troop's name key, upgrade type and faction, with reference.Size as the amount;
        /// map, game type, game mode and client experience are read from the facade and utilities
        /// at the moment of the call.
        /// </summary>
        public void Purchase(ICommonAdventureFacade adventureFacade, TroopReference reference, GamePhase phase)
        {
            var troopDef = _troopLookup.GetDefinition(reference);
            var map = adventureFacade.Level.GetMap();
            // The faction index is wrapped in a FactionReference so the event carries the faction
            // type's name, not its number.
            _lavaAnalytics.SendMinorEvent(new TroopPurchasedEvent()
            {
                troop_name = troopDef.NameKey,
                troop_upgrade_type = reference.UpgradeType.ToString(),
                troop_faction = new FactionReference(troopDef.FactionIndex).GetAsType().ToString(),
                amount = reference.Size,
                ai_system_game_phase = phase.ToString(),
                map =  map.Metadata.PathName,
                is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
                game_type = _utilities.GetGameType(adventureFacade).ToString(),
                game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
                client_experience = _utilities.CurrentClientExperience.ToString(),
            });
        }

        /// <summary>
        /// Same fields and sources as Purchase, differing only in the event type sent, so both must
        /// be changed together to keep the two events alike.
        /// </summary>
        public void Upgrade(ICommonAdventureFacade adventureFacade, TroopReference reference, GamePhase phase)
        {
            var troopDef = _troopLookup.GetDefinition(reference);
            var map = adventureFacade.Level.GetMap();
            _lavaAnalytics.SendMinorEvent(new TroopUpgradedEvent()
            {
                troop_name = troopDef.NameKey,
                troop_upgrade_type = reference.UpgradeType.ToString(),
                troop_faction = new FactionReference(troopDef.FactionIndex).GetAsType().ToString(),
                amount = reference.Size,
                ai_system_game_phase = phase.ToString(),
                map =  map.Metadata.PathName,
                is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
                game_type = _utilities.GetGameType(adventureFacade).ToString(),
                game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
                client_experience = _utilities.CurrentClientExperience.ToString(),
            });
        }

        /// <summary>
        /// Purchases are reported before upgrades; the two passes share no state, so reaching one
        /// cap does not affect the other.
        /// </summary>
        public static void TryCollectAllFromGame(
            ITroopEvents troopEvents,
            ICommonAdventureFacade commonAdventureFacade,
            IGameConfig gameConfig)
        {
            CollectAllPurchases(troopEvents, commonAdventureFacade, gameConfig);
            CollectAllUpgrades(troopEvents, commonAdventureFacade, gameConfig);
        }

        private static void CollectAllPurchases(
            ITroopEvents troopEvents,
            ICommonAdventureFacade commonAdventureFacade,
            IGameConfig gameConfig)
        {
            // Outer key is the game phase, inner key the troop reference, value the summed size,
            // so entries from different rounds of the same phase merge.
            var dict = new System.Collections.Generic.Dictionary<GamePhase, System.Collections.Generic.Dictionary<TroopReference, int>>();

            void AddReference(GamePhase phase, TroopReference troopReference)
            {
                if (!dict.ContainsKey(phase))
                {
                    dict.Add(phase, new System.Collections.Generic.Dictionary<TroopReference, int>());
                }

                if (!dict[phase].ContainsKey(troopReference))
                {
                    dict[phase].Add(troopReference, 0);
                }
                
                // Adds the size rather than 1: a reference of size 5 and an equal reference of
                // size 3 in the same phase give 8.
                dict[phase][troopReference] += troopReference.Size;
            }

            foreach (var team in commonAdventureFacade.Teams.All)
            {
                // Only human teams are reported; other teams' statistics are passed over.
                if (!team.IsHumanPlayer())
                    continue;
                
                foreach (var statisticsRoundState in team.Statistics.All)
                {
                    // Rounds with no recorded purchases have a null list and are skipped.
                    if (statisticsRoundState.TroopPurchases == null)
                        continue;
                    foreach (var troopReference in statisticsRoundState.TroopPurchases)
                    {
                        AddReference(statisticsRoundState.GamePhase, troopReference);
                    }
                }
            }
            
            var count = 0;
            // Read from game config with 32 as the default; a value of 0 or less sends nothing.
            var limit = gameConfig.TryGetValue<int>("analytics.limitations.maxTroopPurchasesPerSession", 32);

            foreach (var keyValuePair in dict)
            {
                foreach (var troopReferenceKVP in keyValuePair.Value)
                {
                    // Continues instead of breaking, so the remaining entries are only skipped.
                    // The cap counts across all phases together, and because Dictionary
                    // enumeration order is unspecified, which entries survive a reached cap is not
                    // fixed.
                    if (count >= limit)
                        continue;

                    // Builds a reference from the stored key and its summed amount, so the event
                    // reports the phase total, not one purchase's size.
                    troopEvents.Purchase(commonAdventureFacade, new TroopReference(troopReferenceKVP.Key, troopReferenceKVP.Value), keyValuePair.Key);
                    count++;
                }
            }
        }

        /// <summary>
        /// Mirrors CollectAllPurchases but reads TroopUpgrades and its own config key, so the
        /// upgrade cap is tuned independently.
        /// </summary>
        private static void CollectAllUpgrades(
            ITroopEvents troopEvents,
            ICommonAdventureFacade commonAdventureFacade,
            IGameConfig gameConfig)
        {
            var dict = new System.Collections.Generic.Dictionary<GamePhase, System.Collections.Generic.Dictionary<TroopReference, int>>();

            void AddReference(GamePhase phase, TroopReference troopReference)
            {
                if (!dict.ContainsKey(phase))
                {
                    dict.Add(phase, new System.Collections.Generic.Dictionary<TroopReference, int>());
                }

                if (!dict[phase].ContainsKey(troopReference))
                {
                    dict[phase].Add(troopReference, 0);
                }
                
                dict[phase][troopReference] += troopReference.Size;
            }

            foreach (var team in commonAdventureFacade.Teams.All)
            {
                if (!team.IsHumanPlayer())
                    continue;
                
                foreach (var statisticsRoundState in team.Statistics.All)
                {
                    if (statisticsRoundState.TroopUpgrades == null)
                        continue;
                    foreach (var troopReference in statisticsRoundState.TroopUpgrades)
                    {
                        AddReference(statisticsRoundState.GamePhase, troopReference);
                    }
                }
            }
            
            var count = 0;
            var limit = gameConfig.TryGetValue<int>("analytics.limitations.maxTroopUpgradesPerSession", 32);

            foreach (var keyValuePair in dict)
            {
                foreach (var troopReferenceKVP in keyValuePair.Value)
                {
                    if (count >= limit)
                        continue;

                    // Each upgrade event carries the summed size of all matching upgrades in that
                    // phase.
                    troopEvents.Upgrade(commonAdventureFacade, new TroopReference(troopReferenceKVP.Key, troopReferenceKVP.Value), keyValuePair.Key);
                    count++;
                }
            }
        }
    }
}
