/*
 * Reports building purchases to analytics. Purchase sends one minor event for a purchase, together
 * with a count and the game phase. TryCollectAllFromGame reads the purchases stored in every human
 * team's statistics and groups them by game phase and purchase. It counts the repeats and then
 * calls Purchase once per group through the IBuildingEvents it is given, up to a limit read from
 * game config.
 */
using System.Collections.Generic;
using Fennelia.Analytics;
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace Analytics.Events
{
    public class BuildingEventsManager : IBuildingEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly AnalyticsUtilities _utilities;
        
        public BuildingEventsManager(
            ILavaAnalytics lavaAnalytics,
            AnalyticsUtilities utilities)
        {
            _lavaAnalytics = lavaAnalytics;
            _utilities = utilities;
        }
        
        /// <summary>
        /// Faction comes from the buying team's state, and the map, game type, game mode and client
        /// experience come from the current game. The amount defaults to 1 for a single purchase,
        /// while TryCollectAllFromGame passes the size of a grouped count.
        /// </summary>
        public void Purchase(
            ICommonAdventureFacade adventureFacade, 
            BuildingPurchase reference, 
            GamePhase phase,
            int amount = 1)
        {
            var currentMap = adventureFacade.Level.GetMap();
            var teamState = adventureFacade.Teams.Get(reference.TeamId);
            
            _lavaAnalytics.SendMinorEvent(new BuildingPurchasedEvent()
            {
                building_name = reference.Type.ToString(),
                building_level = reference.Level,
                building_faction = new SongsOfConquest.Common.Gamestate.FactionReference(teamState.FactionIndex).GetAsType().ToString(),
                amount = amount,
                ai_system_game_phase = phase.ToString(),
                map = currentMap.Metadata.PathName,
                is_randomly_generated_map = currentMap.Metadata.IsRandomlyGenerated,
                game_type = _utilities.GetGameType(adventureFacade).ToString(),
                game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
                client_experience = _utilities.CurrentClientExperience.ToString()
            });
        }

        public static void TryCollectAllFromGame(
            IBuildingEvents events,
            ICommonAdventureFacade commonAdventureFacade,
            IGameConfig gameConfig)
        {
            // Maps each game phase to a count per distinct purchase, so equal BuildingPurchase
            // values in the same phase share one counter according to that type's equality.
            var dict = new Dictionary<GamePhase, Dictionary<BuildingPurchase, int>>();
            
            // Creates the inner dictionary and the zero counter on first sight, so the final
            // increment always has an entry to add to.
            void AddReference(GamePhase phase, BuildingPurchase reference)
            {
                if (!dict.ContainsKey(phase))
                {
                    dict.Add(phase, new Dictionary<BuildingPurchase, int>());
                }

                if (!dict[phase].ContainsKey(reference))
                {
                    dict[phase].Add(reference, 0);
                }
                
                dict[phase][reference] += 1;
            }
            
            // Go through all teams and collect all building purchases
            foreach (var team in commonAdventureFacade.Teams.All)
            {
                // Only potentially send for human players
                if (!team.IsHumanPlayer())
                {
                    // Teams that are not human players contribute nothing to the counts.
                    continue;
                }
                
                foreach (var t in team.Statistics.All)
                {
                    // Statistics entries with no purchase list are skipped instead of enumerated.
                    if (t.BuildingPurchases == null)
                    {
                        continue;
                    }

                    foreach (var p in t.BuildingPurchases)
                    {
                        AddReference(t.GamePhase, p);
                    }
                }
            }

            // Counts events sent across all phases, not per phase.
            var maxBuildingsToSendInASession = 0;
            // Falls back to 32 when the config has no value for this key.
            var maxNumberToSend = gameConfig.TryGetValue(
                "analytics.limitations.maxWielderSkillGainsPerSession",
                //The default value 
                32);

            foreach (var byGamePhase in dict)
            {
                foreach (var byReferenceType in byGamePhase.Value)
                {
                    // This break leaves only the inner loop. Every later phase then breaks on its
                    // first entry, so at most maxNumberToSend events go out in total. With 40
                    // groups and the default limit, 32 are sent, and the groups dropped depend on
                    // Dictionary enumeration order.
                    if (maxBuildingsToSendInASession >= maxNumberToSend)
                    {
                        break;
                    }
                    
                    events.Purchase(commonAdventureFacade, byReferenceType.Key, byGamePhase.Key, byReferenceType.Value);
                    maxBuildingsToSendInASession++;
                }    
            }
        }
    }
}
