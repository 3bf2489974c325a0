/*
 * Sends artifact-equip analytics, either for one equip through Equip or in bulk from a game's
 * recorded statistics. The bulk path walks the per-round statistics of every human team and groups
 * the recorded equips by game phase, commander and artifact, counting repeats. It then calls Equip
 * once per group through the IArtifactEvents instance it was given. A game-config value caps how
 * many events one bulk pass sends. Equip reads the map and game mode from the facade's current
 * level on every call.
 */
using Analytics.Events;
using Fennelia.Analytics;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System.Collections.Generic;
using Fennelia.GameConfig;

namespace Analytics.Events
{
    public class ArtifactEventsManager : IArtifactEvents
    {
        private readonly ILavaAnalytics     _lavaAnalytics;
        private readonly IWielderLookup     _wielderLookup;
        private readonly IArtifactLookup    _artifactLookup;
        private readonly AnalyticsUtilities _utilities;
        
        public ArtifactEventsManager(ILavaAnalytics     lavaAnalytics,
                              IWielderLookup     wielderLookup,
                              IArtifactLookup    artifactLookup,
                              AnalyticsUtilities utilities)
        {
            _lavaAnalytics  = lavaAnalytics;
            _wielderLookup  = wielderLookup;
            _artifactLookup = artifactLookup;
            _utilities      = utilities;
        }
        
        public void Equip(ICommonAdventureFacade adventureFacade, CommanderReference wielder, ArtifactReference artifact, int amount, GamePhase phase)
        {
            // Resolves both definitions before sending: the event takes its wielder name from the
            // wielder definition and its slot from the artifact definition.
            var wielderDefinition   = _wielderLookup.Get(wielder);
            var artifactDefinition  = _artifactLookup.GetDefinition(artifact.type);
            var map                 = adventureFacade.Level.GetMap();

            _lavaAnalytics.SendMinorEvent(new ArtifactEquippedEvent
                                          {
                                              wielder_name                = wielderDefinition.NameKey,
                                              artifact_name               = artifact.type.ToString(),
                                              artifact_slot               = artifactDefinition.Slot.ToString(),
                                              amount                      = amount,
                                              ai_system_game_phase        = phase.ToString(),
                                              map                         = map.Metadata.PathName,
                                              is_randomly_generated_map   = map.Metadata.IsRandomlyGenerated,
                                              game_type                   = _utilities.GetGameType(adventureFacade).ToString(),
                                              game_mode                   = adventureFacade.Level.StartInfo.Mode.ToString(),
                                              client_experience           = _utilities.CurrentClientExperience.ToString()
                                          });

            }
        
        /// <summary>
        /// Hands straight over to CollectAllEquips with the arguments reordered. Because it is
        /// static, it can run against any IArtifactEvents implementation, not just this class.
        /// </summary>
        public static void TryCollectAllFromGame(IArtifactEvents artifactEvents, ICommonAdventureFacade commonAdventureFacade, IGameConfig gameConfig)
        {
            CollectAllEquips(gameConfig, artifactEvents, commonAdventureFacade);
        }

        private static void CollectAllEquips(IGameConfig gameConfig, IArtifactEvents artifactEvents, ICommonAdventureFacade commonAdventureFacade)
        {
            // Counts occurrences per (phase, commander, artifact) key, so repeated equips collapse
            // into one event that carries a count.
            var dict = new Dictionary<(GamePhase                phase,
                                        CommanderReference      commanderReference,
                                        ArtifactReference       artifactReference),
                                        int>();

            void AddReference(GamePhase phase, CommanderReference commanderReference, ArtifactReference artifactReference)
            {
                var key = (phase, commanderReference, artifactReference);
                
                // The first sighting of a key stores 1 and later ones increment it. For example,
                // two rounds in the same phase that each equip the same artifact on the same
                // commander end up as one entry with value 2.
                if (dict.ContainsKey(key) == false)
                {
                    dict.Add(key, 1);
                }
                else
                {
                    dict[key]++;
                }
            }
            
            foreach (var team in commonAdventureFacade.Teams.All)
            {
                // Teams that are not human players are skipped, so only human equips are reported.
                if (team.IsHumanPlayer() == false){ continue; }

                foreach (var round in team.Statistics.All)
                {
                    // Rounds with no recorded equip list are skipped instead of being enumerated.
                    if (round.ArtifactsEquipped == null){ continue; }
                        
                    foreach (var equip in round.ArtifactsEquipped)
                    {
                        AddReference(round.GamePhase, equip.Commander, equip.Artifact);
                    }
                }
            }
            
            var counter = 0;
            // Caps the number of events this pass sends; read from config with 32 as the fallback.
            var max     = gameConfig.TryGetValue("analytics.limitations.maxArtifactEquipsPerSession", 32);
            
            // Dictionary enumeration order is unspecified, so when the cap is reached, which
            // groups get left out does not depend on their count or phase.
            foreach (var kvp in dict)
            {
                artifactEvents.Equip(commonAdventureFacade, kvp.Key.commanderReference, kvp.Key.artifactReference, kvp.Value, kvp.Key.phase);

                counter++;
                
                // The check comes after the send. With max 32, exactly 32 events go out before the
                // break; with max 0 or below, one event is still sent before the loop stops.
                if (counter >= max){ break; }
            }
        }
    }
}
