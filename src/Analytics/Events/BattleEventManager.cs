/*
 * Builds and sends an analytics event when a battle ends, with one event for each side that is
 * neither neutral nor computer controlled. BattleEnded returns at once on non-hosting instances
 * and otherwise passes the attacker and the defender statistics to TrySendEvent in that order.
 * TrySendEvent resolves the network team and both game-state teams. It derives gold values,
 * per-troop extremes and totals from the team's troop list, fills a BattleEndedClientEvent and
 * hands it to the analytics service. GetTroopName and TryGetSpellName turn optional troop
 * references and spell indexes into strings, using an empty string when there is nothing to
 * report.
 */
using System;
using System.Linq;
using SongsOfConquest.Common;
using Fennelia.Analytics;
using UnityEngine;

namespace Analytics.Events
{
    public class BattleEventManager : IBattleEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly AnalyticsUtilities _utilities;
        /// <summary>
        /// Used only to price troops, turning a troop reference and a unit count into a gold value
        /// for the start and end totals.
        /// </summary>
        private readonly SongsOfConquest.Common.IFactionLookup _factionLookup;
        /// <summary>
        /// Used only by GetTroopName to turn a troop reference into its definition's name key.
        /// </summary>
        private readonly SongsOfConquest.Common.ITroopLookup _troopLookup;
        
        public BattleEventManager(
            ILavaAnalytics lavaAnalytics,
            AnalyticsUtilities utilities,
            SongsOfConquest.Common.IFactionLookup factionLookup,
            SongsOfConquest.Common.ITroopLookup troopLookup)
        {
            _lavaAnalytics = lavaAnalytics;
            _utilities = utilities;
            _factionLookup = factionLookup;
            _troopLookup = troopLookup;
        }
        
        public void BattleEnded(
            Fennelia.Networking.IGame game, 
            SongsOfConquest.Common.Battle.IBattleResult result)
        {
            // Only the hosting instance reports battles, so any other instance leaves without
            // building or sending an event.
            if (!game.isHosting)
            {
                return;
            }
            
            // Each side is checked and sent on its own, so one battle yields zero, one or two
            // events depending on which sides pass the filters in TrySendEvent.
            TrySendEvent(game, result, result.Statistics.Attacker);
            TrySendEvent(game, result, result.Statistics.Defender);
        }
        
        private void TrySendEvent(
            Fennelia.Networking.IGame game, 
            SongsOfConquest.Common.Battle.IBattleResult result,
            SongsOfConquest.Common.Statistics.IBattleTeamStatistics teamStatistics)
        {
            // Neutral sides have no network team to report for, so they are dropped before any
            // lookup.
            if (teamStatistics.WasNeutral)
            {
                return;
            }

            var networkTeam = game.client.Teams.Get(teamStatistics.TeamId);
            // A team id with no matching network team ends the method silently instead of throwing
            // further down.
            if (networkTeam == null)
            {
                return;
            }
            
            if (networkTeam.IsComputerControlled)
            {
                return;
            }

            // The local client's own experience is reported only when the local player controls
            // this team; any other human team is tagged as PracticePlayer.
            var clientExperience = networkTeam.ControlledByClient(game.client.Players.LocalPlayer.ClientID) ? _utilities.CurrentClientExperience : ClientExperience.PracticePlayer;
            
            var teamToSendStatisticFor = teamStatistics;
            var sendingTeamState = game.client.Context.GetInstance<SongsOfConquest.Common.ITeamProvider>().Get(teamToSendStatisticFor.TeamId);
            // The opponent is whichever side's team id differs from the reporting team: if the
            // reporting team is the attacker, this resolves the defender, and otherwise the
            // attacker.
            var opponentTeamState = game.client.Context.GetInstance<SongsOfConquest.Common.ITeamProvider>().Get(result.Statistics.Attacker.TeamId == teamToSendStatisticFor.TeamId ? result.Statistics.Defender.TeamId : result.Statistics.Attacker.TeamId);
            var gamePhase = sendingTeamState.CalculateGamePhase();
            var threatLevel = teamToSendStatisticFor.ThreatLevel.threatLevel;
            // Joins the enum's numeric value and its name with a dash, so a value whose underlying
            // number is 2 becomes "2-" followed by its name.
            var threatLevelString = $"{(int)threatLevel}-{threatLevel.ToString()}";

            // Start value prices every troop stack at its pre-fight unit count. The end value
            // prices it at that count minus the units killed. For example, 10 units with 4 killed
            // are priced as 6 units.
            var goldValueAtStartOfBattle = teamStatistics.Troops.Sum(x => _factionLookup.GetTroopValue(x.Reference, x.UnitsBeforeFight));
            var goldValueAtEndOfBattle = teamStatistics.Troops.Sum(x => _factionLookup.GetTroopValue(x.Reference, x.UnitsBeforeFight - x.DamageTaken.Kills));
            
            var gameState = game.client.Context.GetInstance<SongsOfConquest.Common.Gamestate.ICommonAdventureFacade>();
            // OrderByDescending is stable, so on a tie the troop listed first wins. An empty troop
            // list gives null here, which GetTroopName reports as an empty string.
            var troopWithMostKills = teamStatistics.Troops.OrderByDescending(x => x.DamageInflicted.Kills).FirstOrDefault()?.Reference;
            var troopWithMostDamage = teamStatistics.Troops.OrderByDescending(x => x.DamageInflicted.Amount).FirstOrDefault()?.Reference;
            var troopWithMostDeaths = teamStatistics.Troops.OrderByDescending(x => x.DamageTaken.Kills).FirstOrDefault()?.Reference;
            var troopWithMostDamageTaken = teamStatistics.Troops.OrderByDescending(x => x.DamageTaken.Amount).FirstOrDefault()?.Reference;
            var troopWithMostMoves = teamStatistics.Troops.OrderByDescending(x => x.Moves).FirstOrDefault()?.Reference;
            var troopWithMostAbilityUses = teamStatistics.Troops.OrderByDescending(x => x.AbilityUses).FirstOrDefault()?.Reference;
            // These two pick the lowest value, and ties again go to the earliest troop in the
            // list.
            var troopWithLeastDamage = teamStatistics.Troops.OrderBy(x => x.DamageInflicted.Amount).FirstOrDefault()?.Reference;
            var troopWithLeastDamageTaken = teamStatistics.Troops.OrderBy(x => x.DamageTaken.Amount).FirstOrDefault()?.Reference;
            
            var totalTroopKills = teamStatistics.Troops.Sum(x => x.DamageInflicted.Kills);
            var totalTroopDamageDealt = teamStatistics.Troops.Sum(x => x.DamageInflicted.Amount);
            var totalTroopDeaths = teamStatistics.Troops.Sum(x => x.DamageTaken.Kills);
            var totalTroopDamageTaken = teamStatistics.Troops.Sum(x => x.DamageTaken.Amount);
            var totalTroopMoves = teamStatistics.Troops.Sum(x => x.Moves);
            var totalTroopAbilityUses = teamStatistics.Troops.Sum(x => x.AbilityUses);
            
            // gold_value_loss is end minus start, so it is zero or negative: a start of 1000 and
            // an end of 600 give -400, and percentage_loss is 100 - RoundToInt(60) = 40.
            // threat_value scales the threat fraction to a whole number, so 0.756 becomes 76. The
            // battle counts as PvP only when both team states belong to human players. Spell slots
            // past the number of spells cast stay empty.
            var battleAnalyticEvent = new BattleEndedClientEvent
            {
                battle_map = result.Map.Metadata.Name,
                adventure_map = gameState.Level.GetMap().Metadata.PathName,
                encounter_name = teamStatistics.EncounterName,
                outcome = teamStatistics.Outcome.ToString(),
                was_siege_battle = result.Statistics.WasSiegeBattle,
                was_pvp_battle = sendingTeamState.IsHumanPlayer() && opponentTeamState.IsHumanPlayer(),
                battle_length_in_seconds = result.Statistics.BattleLengthInSeconds,
                battle_mode = result.Statistics.BattleMode.ToString(),
                threat_level = threatLevelString,
                game_type = _utilities.GetGameType(gameState).ToString(),
                game_mode = gameState.Level.StartInfo.Mode.ToString(),
                threat_value = Mathf.RoundToInt(teamStatistics.ThreatLevel.threatValue * 100f),
                threat_should_result_in_victory = false,
                was_quick_battle = result.Statistics.WasQuickBattle,
                was_replay_battle = result.Statistics.WasReplayBattle,
                
                client_experience = clientExperience.ToString(),
                initial_gold_value = goldValueAtStartOfBattle,
                gold_value_loss = goldValueAtEndOfBattle - goldValueAtStartOfBattle,
                percentage_loss = 100 - Mathf.RoundToInt((float)goldValueAtEndOfBattle / (float)goldValueAtStartOfBattle * 100f),
                spell_count = teamStatistics.Spells.Count,
                
                faction = new SongsOfConquest.Common.Gamestate.FactionReference(sendingTeamState.FactionIndex).GetAsType().ToString(),
                opponent_faction = new SongsOfConquest.Common.Gamestate.FactionReference(opponentTeamState.FactionIndex).GetAsType().ToString(),
                ai_system_game_phase = gamePhase.ToString(),

                first_spell_casted = TryGetSpellName(teamStatistics, 0),
                second_spell_casted = TryGetSpellName(teamStatistics, 1),
                third_spell_casted = TryGetSpellName(teamStatistics, 2),
                fourth_spell_casted = TryGetSpellName(teamStatistics, 3),
                fifth_spell_casted = TryGetSpellName(teamStatistics, 4),
                sixth_spell_casted = TryGetSpellName(teamStatistics, 5),
                seventh_spell_casted = TryGetSpellName(teamStatistics, 6),
                eighth_spell_casted = TryGetSpellName(teamStatistics, 7),
                ninth_spell_casted = TryGetSpellName(teamStatistics, 8),
                tenth_spell_casted = TryGetSpellName(teamStatistics, 9),
                
                troop_with_most_kills = GetTroopName(troopWithMostKills),
                troop_that_dealt_most_damage = GetTroopName(troopWithMostDamage),
                troop_that_died_most = GetTroopName(troopWithMostDeaths),
                troop_that_took_most_damage = GetTroopName(troopWithMostDamageTaken),
                troops_with_most_moves = GetTroopName(troopWithMostMoves),
                troops_that_used_most_abilities = GetTroopName(troopWithMostAbilityUses),
                troop_that_dealt_least_damage = GetTroopName(troopWithLeastDamage),
                troop_that_took_least_damage = GetTroopName(troopWithLeastDamageTaken),
                
                total_troop_kills = totalTroopKills,
                total_troop_damage_dealt = totalTroopDamageDealt,
                total_troop_deaths = totalTroopDeaths,
                total_troop_damage_taken = totalTroopDamageTaken,
                total_troop_moves = totalTroopMoves,
                total_troop_ability_uses = totalTroopAbilityUses
            };
            
            // Sent as a significant event.
            _lavaAnalytics.SendSignificantEvent(battleAnalyticEvent);
        }
        
        /// <summary>
        /// Turns a possibly missing troop reference into the definition's name key, or an empty
        /// string when the reference is null.
        /// </summary>
        private string GetTroopName(SongsOfConquest.Common.TroopReference? reference)
        {
            if (reference.HasValue)
            {
                return _troopLookup.GetDefinition(reference.Value).NameKey;
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Looks up the spell at the given position in cast order, returning an empty string when
        /// fewer spells were cast than index + 1. For example, with three spells cast, indexes 3 to
        /// 9 all give empty strings.
        /// </summary>
        private static string TryGetSpellName(SongsOfConquest.Common.Statistics.IBattleTeamStatistics statistics, int index)
        {
            if (statistics.Spells.Count <= index)
            {
                return String.Empty;
            }

            var spell = statistics.Spells[index];
            // Type name and tier are joined with no separator, so a tier-2 spell gives its type
            // name followed directly by "2".
            return $"{spell.Type.ToString()}{spell.Tier}";
        }
    }
}
