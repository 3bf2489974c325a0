/*
 * Builds and submits a battle_end analytics event when a battle ends, once for each local team on
 * the attacker or defender side. BattleEnded checks each side independently.
 * SendBattleEndEventForTeam treats that team's statistics as the player and the other side as the
 * opponent, then fills in location, map, timing, threat and army data. CreateArmyData derives
 * gold-value figures from unit costs and delegates to static helpers for the wielder, troops,
 * damage and spells, all of which read only the facade and the battle statistics.
 */
using System;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Statistics;
using SongsOfConquest.Client.Gamestate;

namespace Analytics
{
    /// <summary>
    /// This event is fired whenever a battle ends. It doesn't matter if that battle was started in an adventure game or
    /// through the battlegrounds.
    /// <br/>
    /// It is fired once for each local team taking part in the battle.
    /// </summary>
    [Serializable]
    [AnalyticsComment("This event is fired whenever a battle ends. It doesn't matter if that battle was started in an" +
                      " adventure game or through the battlegrounds.")]
    public class BattleEndEvent : AnalyticsEvent
    {
        public override string key { get { return "battle_end"; } }

        /// <summary>
        /// Formatted as x, then "x", then y from result.Location, as in 13x21.
        /// </summary>
        [AnalyticsInfo("13x21")]
        [AnalyticsCommentAttribute("The tile-location on the adventure-map this battle was initiated on (N/A for battlegrounds)")]
        public string location;
        
        [AnalyticsInfo("Neighbors")]
        [AnalyticsCommentAttribute("The battle-map played on")]
        public string map;

        /// <summary>
        /// Enum values are sent as their ToString names; the typeof argument only feeds the
        /// attribute's example list.
        /// </summary>
        [AnalyticsInfo(typeof(BattleOutcome))]
        [AnalyticsCommentAttribute("The outcome for the player that sent the event")]
        public string outcome;

        [AnalyticsCommentAttribute("Is this battle a siege against either a town or settlement?")]
        public bool siege_battle;

        [AnalyticsCommentAttribute("The number of seconds that have passed in the greater adventure-game when this battle was initiated")]
        public int seconds_passed;
        
        [AnalyticsCommentAttribute("The number of seconds passed from the start of the battle to its conclusion")]
        public int battle_length_in_seconds;

        [AnalyticsInfo(typeof(BattleMode))]
        [AnalyticsCommentAttribute("The mode of battle, really only applicable for battlegrounds")]
        public string battle_mode;

        [AnalyticsCommentAttribute("A container for the players army")]
        public BattleAnalyticsArmy player_army;

        [AnalyticsCommentAttribute("A container for the opponents army")]
        public BattleAnalyticsArmy opponent_army;
        
        [AnalyticsInfo(typeof(ThreatLevel))]
        [AnalyticsCommentAttribute("The threat level as presented to the player")]
        public string threat_level;
        
        [AnalyticsCommentAttribute("The threat value calculated by the system")]
        public int threat_value;
        
        [AnalyticsCommentAttribute("Should this threat level result in a victory?")]
        public bool threat_should_result_in_victory;

        [AnalyticsCommentAttribute("Did the battle result in a victory?")]
        public bool threat_did_result_in_victory;

        [AnalyticsCommentAttribute("True if quick battle was use, false if manual battle")]
        public bool was_quick_battle;
    }

    public class BattleAnalyticsManager : IBattleEvents
    {
        private readonly IAnalytics _analytics;

        public BattleAnalyticsManager(IAnalytics analytics)
        {
            _analytics = analytics;
        }

        /// <summary>
        /// The two checks are independent: a battle with two local teams sends two events, and a
        /// battle with no local team sends none.
        /// </summary>
        public void BattleEnded(IClientAdventureFacade adventureFacade, IBattleResult result)
        {
            if (adventureFacade.Teams.GetIsLocal(result.Statistics.Attacker.TeamId))
            {
                SendBattleEndEventForTeam(adventureFacade, result, result.Statistics.Attacker.TeamId);
            }

            if (adventureFacade.Teams.GetIsLocal(result.Statistics.Defender.TeamId))
            {
                SendBattleEndEventForTeam(adventureFacade, result, result.Statistics.Defender.TeamId);
            }
        }

        #region Send Event
        
        private void SendBattleEndEventForTeam(IClientAdventureFacade adventureFacade, IBattleResult result, int teamId)
        {
            // The side whose TeamId matches becomes the player army, and the other side becomes
            // the opponent.
            var me = result.Statistics.Attacker.TeamId == teamId  ? result.Statistics.Attacker : result.Statistics.Defender;
            var enemy = result.Statistics.Attacker.TeamId == teamId  ? result.Statistics.Defender : result.Statistics.Attacker;

            var e = new BattleEndEvent
            {
                location = $"{result.Location.x}x{result.Location.y}",
                map = result.Map.Metadata.Name,
                outcome = me.Outcome.ToString(),

                player_army = CreateArmyData(adventureFacade, me),
                opponent_army = CreateArmyData(adventureFacade, enemy),

                siege_battle = result.Statistics.WasSiegeBattle,
                seconds_passed = result.Statistics.SecondsPassedAtStartOfBattle,
                battle_length_in_seconds = result.Statistics.BattleLengthInSeconds,
                battle_mode = result.Statistics.BattleMode.ToString(),
            };

            {
                var threatLevel = result.Statistics.ThreatLevel;
                e.threat_level = threatLevel.threatLevel.ToString();
                // The threat value is scaled by 100 and rounded, so 0.734 is sent as 73.
                e.threat_value = Mathf.RoundToInt(result.Statistics.ThreatLevel.threatValue * 100);
                e.threat_should_result_in_victory = result.Statistics.ThreatLevel.wouldResultInInstantBattleVictory;
                // This is judged from the attacker's outcome whichever team the event is for; any
                // outcome except Defeat counts as a victory.
                e.threat_did_result_in_victory = result.Statistics.Attacker.Outcome != BattleOutcome.Defeat;

                e.was_quick_battle = result.Statistics.WasQuickBattle;
            }

            _analytics.SubmitEvent(e);
        }

        private static BattleAnalyticsArmy CreateArmyData(IClientAdventureFacade adventureFacade, IBattleTeamStatistics teamStatistics)
        {
            var team = adventureFacade.Teams.Get(teamStatistics.TeamId);

            // Sums, over all troops, each unit's normalized cost times its units before the fight.
            var initialGoldValue = teamStatistics.Troops.Sum(x => adventureFacade.Troops.GetUnitDefinition(x.Reference).Cost.GetNormalizedValue() * x.UnitsBeforeFight);
            // This holds the value of the survivors, units before minus kills. For example, two
            // troops at 10 per unit with 20 and 5 units, where 8 of the first are killed, give 250
            // initially and 170 surviving.
            var killedGoldValue = teamStatistics.Troops.Sum(x => adventureFacade.Troops.GetUnitDefinition(x.Reference).Cost.GetNormalizedValue() * (x.UnitsBeforeFight - x.DamageTaken.Kills));

            // With the numbers above, gold_value_loss = 170 - 250 = -80 and percentage_loss = 100
            // - round(68) = 32. If the team is not found, ai_mode and ai_difficulty are null.
            return new BattleAnalyticsArmy
            {
                team = teamStatistics.TeamId,
                encounter_name = teamStatistics.EncounterName,

                ai_mode = team?.AiMode.ToString(),
                ai_difficulty = team?.AiDifficulty.ToString(),

                is_local = adventureFacade.Teams.GetIsLocal(teamStatistics.TeamId),

                wielder = CreateWielderData(adventureFacade, teamStatistics.Commander),
                troops = teamStatistics.Troops.Select(x => CreateTroopData(adventureFacade, x)).ToArray(),
                casted_spells = teamStatistics.Spells.Select(CreateSpellData).ToArray(),

                initial_gold_value = initialGoldValue,
                gold_value_loss = killedGoldValue - initialGoldValue,
                percentage_loss = 100 - Mathf.RoundToInt(killedGoldValue / (float) initialGoldValue * 100),
                total_damage_taken = teamStatistics.GetTotalDamageTaken(),
                total_damage_inflicted = teamStatistics.GetTotalDamageInflicted()
            };
        }

        private static BattleAnalyticsWielder CreateWielderData(IClientAdventureFacade adventureFacade, IBattleCommanderStatistics wielderStatistics)
        {
            // Missing statistics, or a commander the facade cannot find, yields a placeholder
            // wielder that carries only a name.
            var commanderState = wielderStatistics == null ? null : adventureFacade.Commanders.Get(wielderStatistics.Id);

            if (wielderStatistics == null || commanderState == null)
            {
                return new BattleAnalyticsWielder
                {
                    name = "unknown wielder (missing statistics)"
                };
            }
            
            // The level comes from the current commander state, while xp_gained comes from the
            // battle statistics; each skill is written as its name followed directly by its level.
            return new BattleAnalyticsWielder
            {
                name = wielderStatistics.Reference.Name,

                xp_gained = wielderStatistics.XpGained,
                level = commanderState.Level,
                
                offense = commanderState.Stats.Offense.GetValue(),
                defense = commanderState.Stats.Defense.GetValue(),
                command = commanderState.Stats.Command.GetValue(),
                spell_damage_power_percent = commanderState.Stats.SpellDamagePowerPercent.GetValue(),

                skills = commanderState.Skills.Select(x => $"{x.Skill.ToString()}{x.Level}").ToArray()
            };
        }

        private static BattleAnalyticsTroop CreateTroopData(IClientAdventureFacade adventureFacade, IBattleTroopStatistics troop)
        {
            // The troop is named by the unit definition's BaseKey, with its upgrade type sent as a
            // separate field.
            var unitDefinition = adventureFacade.Troops.GetUnitDefinition(troop.Reference);

            return new BattleAnalyticsTroop
            {
                name = unitDefinition.BaseKey,
                upgrade = troop.Reference.UpgradeType.ToString(),

                initial_size = troop.UnitsBeforeFight,

                moves = troop.Moves,
                ability_uses = troop.AbilityUses,

                damage_taken = CreateTroopDamageData(troop.DamageTaken),
                damage_inflicted = CreateTroopDamageData(troop.DamageInflicted),
            };
        }

        private static BattleAnalyticsTroopDamage CreateTroopDamageData(IDamageStatistics damageStatistics)
        {
            return new BattleAnalyticsTroopDamage
            {
                amount = damageStatistics.Amount,
                kills = damageStatistics.Kills,
                count = damageStatistics.Count
            };
        }

        private static string CreateSpellData(IBattleSpellStatistics spellStatistics)
        {
            // The spell type name and tier are joined with no separator.
            return $"{spellStatistics.Type.ToString()}{spellStatistics.Tier}";
        }
        #endregion
    }
}
