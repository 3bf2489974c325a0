/*
 * Reads and edits the battle's commander list held in the shared battle state, finding commanders
 * by id, by team, or by the team of the troop at the head of the turn queue. Current and Opponent
 * need a non-empty queue and exactly one battle troop whose Id matches the queue head, because
 * Single throws otherwise. Team lookups log an error and return null when no commander has that
 * team. Essence totals count only living troops of the given commander, either for one type or
 * merged with the commander's own essences.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle.Facade
{
    public class CommonBattleCommanderFacade : ICommonBattleCommanderFacade
    {
        #region Fields

        /// <summary>
        /// Protected, so derived classes read the same battle state.
        /// </summary>
        protected IBattleState _battleState;
        private readonly SongsOfConquest.ILog _log;

        #endregion

        #region Construction

        [Inject]
        public CommonBattleCommanderFacade(IBattleState battleState, SongsOfConquest.ILog log)
        {
            _battleState = battleState ?? throw new System.ArgumentNullException("battleState");
            // The log is not null-checked; it is only used when GetForTeam finds no commander.
            _log = log;
        }

        #endregion

        #region ICommonBattleCommanderFacade Implementation

        public ICommanderState Current
        {
            get
            {
                if(_battleState.Queue.Count == 0)
                {
                    throw new InvalidOperationException("There are not units in the queue, so there can be no current commander");
                }


                // Finds the troop at the head of the queue by id to get its team; Single throws if
                // no troop or more than one troop matches.
                return GetForTeam(_battleState.BattleTroops.Single(x => x.Id == _battleState.Queue[0].Id).TeamId);
                
            }
        }

        public ICommanderState Opponent
        {
            get
            {
                if(_battleState.Queue.Count == 0)
                {
                    throw new InvalidOperationException("There are not units in the queue, so there can be no opponent commander");
                }

                // If the head troop is on the attacking team the opponent is the defender; any
                // other team id, known or not, gives the attacker.
                int teamId = _battleState.BattleTroops.Single(x => x.Id == _battleState.Queue[0].Id).TeamId == _battleState.AttackingTeamId ? _battleState.DefendingTeamId : _battleState.AttackingTeamId;
                return GetForTeam(teamId);
                
            }
        }

        public ICommanderState Attacker
        {
            get
            {
                return GetForTeam(_battleState.AttackingTeamId);
            }
        }

        public ICommanderState Defender
        {
            get
            {
                return GetForTeam(_battleState.DefendingTeamId);
            }
        }

        /// <summary>
        /// Appends without checking for an existing commander with the same id or team, so Get and
        /// GetForTeam return whichever was added first.
        /// </summary>
        public void Add(ICommanderState commander)
        {
            if (commander == null)
            {
                throw new ArgumentNullException("commander");
            }

            _battleState.BattleCommanders.Add(commander);
        }

        /// <summary>
        /// Sums one essence type over this commander's living troops; the commander's own essences
        /// are not included, and no matching troops gives 0.
        /// </summary>
        public int GetTroopEssenceIncome(int commanderId, EssenceType essenceType)
        {
            return _battleState.BattleTroops.Where(troop => troop.CommanderId == commanderId && troop.GetIsAlive()).Sum(troop => troop.Stats.Essences.GetValue(essenceType));
        }

        /// <summary>
        /// Starts from the commander's own essences and adds each living troop's amounts per type.
        /// Example: commander Fire 2 plus two troops with Fire 1 and Fire 3 gives Fire 6. Get
        /// returns null for an unknown id, so Stats access then throws.
        /// </summary>
        public Dictionary<EssenceType, int> GetTotalEssenceAmounts(int commanderId)
        {
            var totalEssenceDict = Get(commanderId).Stats.Essences.GetAllEssences().ToDictionary(essenceTuple => essenceTuple.essenceType, essenceTuple => essenceTuple.amount);

            foreach (var troop in _battleState.BattleTroops.Where(x => x.CommanderId == commanderId && x.GetIsAlive()))
            {
                foreach (var (essenceType, amount) in troop.Stats.Essences.GetAllEssences())
                {
                    if (!totalEssenceDict.ContainsKey(essenceType))
                    {
                        totalEssenceDict.Add(essenceType, amount);
                    }
                    else
                    {
                        totalEssenceDict[essenceType] += amount;
                    }
                }
            }

            return totalEssenceDict;
        }

        public void Clear()
        {
            _battleState.BattleCommanders.Clear();
        }

        public IList<ICommanderState> All
        {
            get
            {
                // Returns a new list, so adding or removing on it does not change the battle's
                // commander list.
                return _battleState.BattleCommanders.ToList();
            }
        }

        /// <summary>
        /// Linear scan returning the first commander with this id, or null if none.
        /// </summary>
        public ICommanderState Get(int id)
        {
            for (int i = 0; i < _battleState.BattleCommanders.Count; i++)
            {
                ICommanderState state = _battleState.BattleCommanders[i];
                if (state.Id == id)
                {
                    return state;
                }
            }

            return null;
        }

        public ICommanderState GetForTeam(int teamId)
        {
            // The first commander on the team wins; when none exists the error is logged and null
            // is returned.
            var state = _battleState.BattleCommanders.FirstOrDefault(x => x.TeamId == teamId);

            if(state == null)
            {
                _log.Error($"No battle commander with team id {teamId} was found. Are you sure you're not looking for regular commanders (In that case, use the AdventureFacade)");
            }

            return state;
        }

        #endregion
    }
}
