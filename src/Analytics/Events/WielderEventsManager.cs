/*
 * Turns wielder purchases and skill gains into analytics events. Purchase and GainSkill look up
 * the commander, read the current map and send one minor event, with amount defaulting to 1 for a
 * single occurrence. TryCollectAllFromGame walks every human team's per-round statistics and
 * counts identical purchase or skill-gain records per game phase. It then calls the interface
 * methods once per distinct record, passing the count as amount. Purchases are collected before
 * skill gains, each under its own configurable cap.
 */
using Fennelia.Analytics;
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;

namespace Analytics.Events
{
    /// <summary>
    /// Unlike the troop manager, amounts here are occurrence counts, not sizes.
    /// </summary>
    public class WielderEventsManager : IWielderEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly IWielderLookup _lookup;
        private readonly AnalyticsUtilities _utilities;

        public WielderEventsManager(
            ILavaAnalytics lavaAnalytics,
            IWielderLookup lookup,
            AnalyticsUtilities utilities)
        {
            _lavaAnalytics = lavaAnalytics;
            _lookup = lookup;
            _utilities = utilities;
        }

        /// <summary>
        /// birthNumber and amount are passed through unchanged; the commander looked up from the
        /// reference supplies the unique name and faction index.
        /// </summary>
        public void Purchase(ICommonAdventureFacade adventureFacade, CommanderReference reference, int birthNumber, SongsOfConquest.Common.Adventure.GamePhase phase, int amount = 1)
        {
            var commander = _lookup.Get(reference);
            var map = adventureFacade.Level.GetMap();
            _lavaAnalytics.SendMinorEvent(new WielderPurchasedEvent()
            {
                wielder_name = commander.UniqueName,
                wielder_faction = new FactionReference(commander.FactionIndex).GetAsType().ToString(),
                wielder_birth_number = birthNumber,
                amount = amount,
                ai_system_game_phase = phase.ToString(),
                map =  map.Metadata.PathName,
                is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
                game_type = _utilities.GetGameType(adventureFacade).ToString(),
                game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
                client_experience = _utilities.CurrentClientExperience.ToString(),
            });
        }

        /// <summary>
        /// Level and birth number come from the caller, and the skill is sent as its Skill value
        /// converted with ToString together with its Level.
        /// </summary>
        public void GainSkill(
            ICommonAdventureFacade adventureFacade,
            CommanderReference reference,
            int level,
            int birthNumber,
            SkillReference skill,
            SongsOfConquest.Common.Adventure.GamePhase phase,
            int amount = 1)
        {
            var commander = _lookup.Get(reference);
            var map = adventureFacade.Level.GetMap();
            _lavaAnalytics.SendMinorEvent(new WielderSkillGainedEvent()
            {
                wielder_name = commander.UniqueName, 
                wielder_faction = new FactionReference(commander.FactionIndex).GetAsType().ToString(), 
                wielder_level = level,
                wielder_birth_number = birthNumber, 
                skill_name = skill.Skill.ToString(), 
                skill_level = skill.Level, 
                amount = amount, 
                ai_system_game_phase = phase.ToString(),
                map =  map.Metadata.PathName,
                is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
                game_type = _utilities.GetGameType(adventureFacade).ToString(),
                game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
                client_experience = _utilities.CurrentClientExperience.ToString(),
            });
        }

        public static void TryCollectAllFromGame(
            IWielderEvents events, 
            ICommonAdventureFacade commonAdventureFacade, IGameConfig gameConfig)
        {
            CollectAllPurchases(events, commonAdventureFacade, gameConfig);
            CollectAllSkillGains(events, commonAdventureFacade, gameConfig);
        }

        /// <summary>
        /// Records are grouped by phase and then by WielderPurchase value, so two purchases count
        /// together only when they compare equal.
        /// </summary>
        private static void CollectAllPurchases(IWielderEvents events, ICommonAdventureFacade commonAdventureFacade,
            IGameConfig gameConfig)
        {
            var dict = new System.Collections.Generic.Dictionary<
                SongsOfConquest.Common.Adventure.GamePhase,
                System.Collections.Generic.Dictionary<WielderPurchase, int>>();

            void AddReference(SongsOfConquest.Common.Adventure.GamePhase phase, WielderPurchase reference)
            {
                if (!dict.ContainsKey(phase))
                {
                    dict.Add(phase, new System.Collections.Generic.Dictionary<WielderPurchase, int>());
                }

                if (!dict[phase].ContainsKey(reference))
                {
                    dict[phase].Add(reference, 0);
                }
                
                // Counts occurrences: the same purchase record seen in three rounds of one phase
                // yields 3.
                dict[phase][reference] += 1;
            }

            foreach (var team in commonAdventureFacade.Teams.All)
            {
                if (!team.IsHumanPlayer())
                    continue;
                
                foreach (var statisticsRoundState in team.Statistics.All)
                {
                    // Rounds without wielder purchases have a null list and contribute nothing.
                    if (statisticsRoundState.WielderPurchases == null)
                        continue;
                    foreach (var troopReference in statisticsRoundState.WielderPurchases)
                    {
                        AddReference(statisticsRoundState.GamePhase, troopReference);
                    }
                }
            }
            
            var count = 0;
            // Defaults to 32 when the config lacks the key; the cap applies across all phases of
            // purchases.
            var limit = gameConfig.TryGetValue<int>("analytics.limitations.maxWielderPurchasesPerSession", 32);
            foreach (var keyValuePair in dict)
            {
                foreach (var wielderPurchaseKVP in keyValuePair.Value)
                {
                    // As with troops, a reached cap skips the rest, and unspecified Dictionary
                    // order decides which records are dropped.
                    if (count >= limit)
                        continue;

                    // The inner key supplies commander and birth number, the outer key the phase,
                    // and the count becomes amount.
                    events.Purchase(commonAdventureFacade,
                        wielderPurchaseKVP.Key.Commander,
                        wielderPurchaseKVP.Key.CommanderBirthNumber,
                        keyValuePair.Key,
                        wielderPurchaseKVP.Value);
                    
                    count++;
                }
            }
        }
        
        /// <summary>
        /// Same shape as CollectAllPurchases but keyed by WielderSkillGain, whose commander, level,
        /// birth number and skill all go into the event.
        /// </summary>
        private static void CollectAllSkillGains(IWielderEvents events, ICommonAdventureFacade commonAdventureFacade,
            IGameConfig gameConfig)
        {
            var dict = new System.Collections.Generic.Dictionary<
                SongsOfConquest.Common.Adventure.GamePhase,
                System.Collections.Generic.Dictionary<WielderSkillGain, int>>();

            void AddReference(SongsOfConquest.Common.Adventure.GamePhase phase, WielderSkillGain reference)
            {
                if (!dict.ContainsKey(phase))
                {
                    dict.Add(phase, new System.Collections.Generic.Dictionary<WielderSkillGain, int>());
                }

                if (!dict[phase].ContainsKey(reference))
                {
                    dict[phase].Add(reference, 0);
                }
                
                // Example: a skill-gain record appearing twice in one phase and once in another
                // sends two events, with amounts 2 and 1.
                dict[phase][reference] += 1;
            }

            foreach (var team in commonAdventureFacade.Teams.All)
            {
                if (!team.IsHumanPlayer())
                    continue;
                
                foreach (var statisticsRoundState in team.Statistics.All)
                {
                    if (statisticsRoundState.WielderSkillGains == null)
                        continue;
                    foreach (var troopReference in statisticsRoundState.WielderSkillGains)
                    {
                        AddReference(statisticsRoundState.GamePhase, troopReference);
                    }
                }
            }
            
            var count = 0;
            // Uses its own config key, so skill gains are capped separately from purchases.
            var limit = gameConfig.TryGetValue<int>("analytics.limitations.maxWielderSkillGainsPerSession", 32);
            foreach (var keyValuePair in dict)
            {
                foreach (var referenceKVP in keyValuePair.Value)
                {
                    if (count >= limit)
                        continue;

                    // A reached purchase cap never reduces this one, since the counter is local to
                    // this method.
                    events.GainSkill(commonAdventureFacade,
                        referenceKVP.Key.Commander,
                        referenceKVP.Key.CommanderLevel,
                        referenceKVP.Key.CommanderBirthNumber,
                        referenceKVP.Key.Skill,
                        keyValuePair.Key,
                        referenceKVP.Value);
                    
                    count++;
                }
            }
        }
    }
}
