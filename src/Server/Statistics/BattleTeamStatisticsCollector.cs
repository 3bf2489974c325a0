/*
 * Gathers one side's battle statistics. The constructor fills the team fields, creates a commander
 * collector, and creates one troop collector per troop. The Troops array holds each troop
 * collector's Stats at the same index. On every response it appends troops newly created for this
 * team, forwards the response to the commander collector and all troop collectors, and records
 * spells that this side's commander cast successfully.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Statistics;
using UnityEngine;

namespace SongsOfConquest.Server.Statistics
{
    [Serializable]
    public class BattleTeamStatisticsCollector : IStatistic
    {
        [SerializeField] private BattleTeamStatistics _battleTeamStatistics = new BattleTeamStatistics();
        public BattleTeamStatistics BattleTeamStatistics => _battleTeamStatistics;

        private BattleTroopStatisticsCollector[] _troopCollectors;
        private BattleCommanderStatisticsCollector _commanderCollector;

        public BattleTeamStatisticsCollector(ITeamState team, ICommanderState commander, IBattleTroopState[] troops, ThreatLevelPayload threatLevelPayload)
        {
            // A side with no troops cannot be recorded; the exception stops the whole battle
            // record from being built.
            if (troops == null || troops.Length == 0)
                throw new InvalidOperationException("Cannot collect statistics with empty troop list!");

            _battleTeamStatistics.TeamId = team.Id;
            // Uses the encounter name when one is set, and otherwise falls back to the commander
            // reference's name.
            _battleTeamStatistics.EncounterName = !string.IsNullOrEmpty(commander.EncounterName) ? commander.EncounterName : commander.Reference.Name;
            _battleTeamStatistics.Colors = team.Colors;
            _battleTeamStatistics.WasNeutral = team.GetIsNeutral();
            _battleTeamStatistics.WasAiControlled = team.IsAiPlayer();
            _battleTeamStatistics.AiDifficulty = team.AiDifficulty;
            _battleTeamStatistics.ThreatLevel = threatLevelPayload;
            _commanderCollector = new BattleCommanderStatisticsCollector(commander);
            _battleTeamStatistics.Commander = _commanderCollector.CommanderStatistic;

            _battleTeamStatistics.Troops = new BattleTroopStatistics[troops.Length];
            _troopCollectors = new BattleTroopStatisticsCollector[troops.Length];
            for (int i = 0; i < troops.Length; i++)
            {
                _troopCollectors[i] = new BattleTroopStatisticsCollector(troops[i]);
                // Keeps the two arrays parallel: Troops[i] is _troopCollectors[i].Stats.
                _battleTeamStatistics.Troops[i] = _troopCollectors[i].Stats;
            }
        }

        public void HandleResponseExecuted(ICommandResponse response)
        {
            if(_battleTeamStatistics != null)
            {
                // Only troops created for this team are added; those of the other side or with a
                // null Troop are ignored.
                if(response is CreateBattleTroopCommand.Response addedTroopResponse && addedTroopResponse.Troop != null && addedTroopResponse.Troop.TeamId == _battleTeamStatistics.TeamId)
                {
                    // Grows the collector array by one; for example, 5 collectors become 6, with
                    // the new one at index 5.
                    var oldCount = _troopCollectors?.Length ?? 0;
                    var newCollector = new BattleTroopStatisticsCollector(addedTroopResponse.Troop);
                    var newCollectors = new BattleTroopStatisticsCollector[oldCount + 1];
                    _troopCollectors?.CopyTo(newCollectors, 0);
                    newCollectors[oldCount] = newCollector;
                    _troopCollectors = newCollectors;

                    // Grows Troops the same way, so the new Stats lands at the same index as its
                    // collector.
                    var oldCountX = _battleTeamStatistics.Troops?.Length ?? 0;
                    var trooperStats = new BattleTroopStatistics[oldCountX + 1];
                    _battleTeamStatistics.Troops?.CopyTo(trooperStats, 0);
                    trooperStats[oldCountX] = newCollector.Stats;
                    _battleTeamStatistics.Troops = trooperStats;
                }
            }

            _commanderCollector.HandleResponseExecuted(response);

            if (_battleTeamStatistics != null && _battleTeamStatistics.Troops != null && _troopCollectors != null)
            {
                // Loops over Troops.Length while indexing _troopCollectors, which relies on the
                // two arrays staying the same length. A troop added above also receives the
                // response that created it.
                for (int i = 0; i < _battleTeamStatistics.Troops.Length; i++)
                {
                    // Null collectors are logged and skipped so the remaining troops still get the
                    // response.
                    if (_troopCollectors[i] == null)
                    {
                        Debug.LogError("There is a null statistics collector entry at index " + i);
                        continue;
                    }
                    _troopCollectors[i].HandleResponseExecuted(response);
                }

            }

            // Spell statistics are handled after the troop collectors have seen the response.
            if (response is CastBattleSpellCommand.Response spellResponse)
            {
                HandleCastBattleSpellCommand(spellResponse);
            }
        }

        private void HandleCastBattleSpellCommand(CastBattleSpellCommand.Response castSpellResponse)
        {
            // Casts by the other side's commander are ignored.
            if (castSpellResponse.CommanderId != _battleTeamStatistics.Commander.Id)
            {
                return;
            }

            // Failed casts are not recorded.
            if (!castSpellResponse.CastResponse.Success)
            {
                return;
            }

            BattleSpellStatistics spellStatistics = new BattleSpellStatistics(castSpellResponse.CastResponse.Identifier, castSpellResponse.CastResponse.Tier);
            _battleTeamStatistics.AddSpell(spellStatistics);
        }
    }
}
