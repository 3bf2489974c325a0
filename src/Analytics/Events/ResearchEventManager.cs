/*
 * Reports research purchases to analytics as minor events. ResearchPurchasedEvent carries the
 * research name, a count, the AI game phase and the game's context. Purchase fills it from the
 * adventure facade and the shared utilities, and sends it. TryCollectAllFromGame sums up a
 * finished set of per-round statistics instead. It tallies each human team's research and wall
 * purchases by game phase and name, then sends one Purchase call per distinct pair, up to a
 * configured cap.
 */
using Fennelia.Analytics;
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;

namespace Analytics.Events
{
    /// <summary>
    /// This event is fired when a research is purchased
    /// </summary>
    [LavaAnalyticsComment("This event is fired when a research is purchased")]
    [System.Serializable]
    public class ResearchPurchasedEvent : LavaAnalyticsEvent
    {
        public override string key => "research_purchased";

        /// <summary>
        /// The name of a research
        /// </summary>
        [LavaAnalyticsInfo("The name of a research")]
        public string research_name;

        /// <summary>
        /// The amount of something
        /// </summary>
        [LavaAnalyticsInfo("The amount of something")]
        public int amount;

        /// <summary>
        /// The phase of the game as indicated by the AI system (based on player's total income)
        /// </summary>
        [LavaAnalyticsInfo(typeof(GamePhase))]
        [LavaAnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)")]
        public string ai_system_game_phase;

        /// <summary>
        /// The map the current game is being played on
        /// </summary>
        [LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
        [LavaAnalyticsComment("The map the current game is being played on")]
        public string map;

        /// <summary>
        /// Is the map a randomly generated one?
        /// </summary>
        [LavaAnalyticsInfo("True", "False")]
        [LavaAnalyticsComment("Is the map a randomly generated one?")]
        public bool is_randomly_generated_map;

        /// <summary>
        /// The game-mode of this game
        /// </summary>
        [LavaAnalyticsInfo(typeof(AdventureGameMode))]
        [LavaAnalyticsComment("The game-mode of this game")]
        public string game_mode = "unset";

        /// <summary>
        /// The type of this game
        /// </summary>
        [LavaAnalyticsInfo(typeof(GameType))]
        [LavaAnalyticsComment("The type of this game")]
        public string game_type;

        /// <summary>
        /// The general experience of the client
        /// </summary>
        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
    }

    public class ResearchEventsManager : IResearchEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly AnalyticsUtilities _utilities;

        public ResearchEventsManager(ILavaAnalytics lavaAnalytics, AnalyticsUtilities utilities)
        {
            this._lavaAnalytics = lavaAnalytics;
            this._utilities = utilities;
        }
        /// <summary>
        /// The map is fetched once and supplies both the path name and the random-generation flag.
        /// The amount defaults to 1 for a single purchase, while the batch path passes its summed
        /// tallies.
        /// </summary>
        public void Purchase(ICommonAdventureFacade adventureFacade, string researchName, GamePhase phase, int amount = 1)
        {
            var map = adventureFacade.Level.GetMap();
            this._lavaAnalytics.SendMinorEvent(new ResearchPurchasedEvent
            {
                research_name = researchName,
                amount = amount,
                ai_system_game_phase = phase.ToString(),
                map = map.Metadata.PathName,
                is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
                game_type = this._utilities.GetGameType(adventureFacade).ToString(),
                game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
                client_experience = _utilities.CurrentClientExperience.ToString()
            });
        }

        public static void TryCollectAllFromGame(IResearchEvents events, ICommonAdventureFacade commonAdventureFacade, IGameConfig gameConfig)
        {
            // Entries are keyed by phase, then by purchase name, and each value counts every
            // occurrence across all human teams and rounds. For example, two teams buying the same
            // research in the same phase give one entry with a count of 2.
            var valuesByPhase = new Dictionary<GamePhase, Dictionary<string, int>>();

            // A missing inner dictionary or name is created with a zero count before the
            // increment, so a first sighting ends at 1.
            void AddReference(GamePhase phase, string name)
            {
                if (!valuesByPhase.ContainsKey(phase))
                {
                    valuesByPhase.Add(phase, new Dictionary<string, int>());
                }
                if (!valuesByPhase[phase].ContainsKey(name))
                {
                    valuesByPhase[phase].Add(name, 0);
                }

                valuesByPhase[phase][name] += 1;
            }


            foreach (var team in commonAdventureFacade.Teams.All)
            {
                // Teams that are not human players add nothing to the tallies.
                if (team.IsHumanPlayer())
                {
                    foreach (var round in team.Statistics.All)
                    {
                        // Rounds whose purchase lists are null are skipped rather than
                        // dereferenced.
                        if (round.ResearchPurchases != null)
                        {
                            foreach (var research in round.ResearchPurchases)
                            {
                                AddReference(round.GamePhase, research.ToString());
                            }
                        }

                        if (round.WallPurchases != null)
                        {
                            foreach (var wallLevel in round.WallPurchases)
                            {
                                // Wall purchases share the same tally as research, under a name
                                // made of the "Walls_" prefix and the wall level.
                                AddReference(round.GamePhase, $"Walls_{wallLevel}");
                            }
                        }
                    }
                }
            }

            var n = 0;
            // The cap is read from the game config under this key, with 32 passed as the default.
            var maxResearchTrackingAmount = ((ISimpleGameConfig)gameConfig).TryGetValue<int>("analytics.limitations.maxResearchPurchasesPerSession", 32);
            foreach (var phaseAndData in valuesByPhase)
            {
                foreach (var nameAndValue in phaseAndData.Value)
                {
                    // n counts events sent across all phases, so the cap limits the whole session
                    // rather than each phase. For example, with a cap of 32 and 40 distinct pairs,
                    // 8 pairs are dropped, and which ones depends on dictionary enumeration order.
                    if (n < maxResearchTrackingAmount)
                    {
                        // The call goes through the passed interface, so whichever IResearchEvents
                        // implementation is given receives one call per pair.
                        events.Purchase(commonAdventureFacade, nameAndValue.Key, phaseAndData.Key, nameAndValue.Value);
                        n++;
                    }
                }
            }
        }
    }
}
