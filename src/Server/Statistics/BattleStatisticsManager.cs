/*
 * Keeps the BattleStatisticsCollector for the current battle and rebuilds it from the battle
 * facade's state. A new one is built when a battle is initiated, or when a host migration arrives
 * while a battle is active. The base class then forwards every later response to it. Get returns
 * null until the first collector exists.
 */
using JetBrains.Annotations;
using SongsOfConquest.Common.Statistics;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Battle;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Statistics
{
    public class BattleStatisticsManager : AbstractStatisticsManager, IBattleStatisticsManager
    {
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly ICommonBattleFacade _battleFacade;

        private BattleStatisticsCollector _battleStatistics;

        /// <summary>
        /// The adventure facade is optional; when it is missing, the elapsed seconds are recorded
        /// as 0.
        /// </summary>
        public BattleStatisticsManager([InjectOptional] ICommonAdventureFacade adventureFacade, ICommonBattleFacade battleFacade, 
            IServerCommandProcessor commandProcessor) : base(commandProcessor)
        {
            _adventureFacade = adventureFacade;
            _battleFacade = battleFacade;
        }

        protected override IStatistic Statistics => _battleStatistics;

        public IBattleStatistics Get() => _battleStatistics?.Stats;

        /// <summary>
        /// The base class calls this hook before forwarding to Statistics, so the freshly built
        /// collector also receives the InitiateBattle response.
        /// </summary>
        protected override void HandleResponseExecuted(ICommandResponse response)
        {
            if (response is InitiateBattleCommand.Response)
            {
                CreateNewStatistics();
            }
            else if(response is OnHostMigratedCommand.Response && _battleFacade.IsBattleActive)
            {
                CreateNewStatistics();
            }
        }

        private void CreateNewStatistics()
        {
            var attackingTeam = _battleFacade.Teams.AttackingTeam;
            var attackingCommander = _battleFacade.Commanders.Attacker;
            // Troops are split by team id; if either side has none, the team collector constructor
            // throws.
            var attackingTroops = _battleFacade.Troops.All.Where(x => x.TeamId == _battleFacade.Teams.AttackingTeam.Id).ToArray();

            var defendingTeam = _battleFacade.Teams.DefendingTeam;
            var defendingCommander = _battleFacade.Commanders.Defender;
            var defendingTroops = _battleFacade.Troops.All.Where(x => x.TeamId == _battleFacade.Teams.DefendingTeam.Id).ToArray();

            _battleStatistics = new BattleStatisticsCollector(
                _battleFacade.BattleMode,
                _battleFacade.ThreatLevel,
                _battleFacade.DefenderThreatLevel,
                _battleFacade.Level.GetMap(),
                _adventureFacade?.SecondsPassed ?? 0,
                attackingTeam,
                attackingCommander,
                attackingTroops,
                defendingTeam,
                defendingCommander,
                defendingTroops,
                _battleFacade.IsQuickBattle,
                _battleFacade.IsReplay);
        }
    }
}
