/*
 * Runs a per-turn countdown for online battles and for adventure maps with turn times enabled, and
 * ends the local team's turn when it runs out. Begin-battle and new-turn events from the battle
 * facade load the limits and reset the countdown, and Tick spends it. A team that times out gets a
 * strike and then the shorter strike limit, until a turn it ends without a timeout clears the
 * strike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Battle {
    public class BattleTurnTimerManager : IBattleTurnTimerManager, IInitializable, IDisposable, ITickable {
        private readonly IClientBattleFacade _battleFacade;
        private readonly IClientAdventureFacade _adventureFacade;
        private readonly ICommandWaiter _commandWaiter;
        private readonly IGameConfig _configProvider;
        /// <summary>
        /// Team ids that hit the limit. ResetTimer gives them the strike time instead of the normal
        /// one.
        /// </summary>
        private ISet<int> _teamsWithTimeOutStrikes;
        private int _turnTimeNoStrike = Int32.MaxValue;
        private int _turnTimeWithStrike = Int32.MaxValue;
        private float _timeUntilForceEndTurn = Single.MaxValue;
        /// <summary>
        /// Turn number of the last timeout. It starts far below any real turn so that no early turn
        /// looks like it followed a forced end.
        /// </summary>
        private int _turnWhenLastForceEnded = -100;
        
        [Inject]
        public BattleTurnTimerManager(IClientBattleFacade battleFacade, IClientAdventureFacade adventureFacade, ICommandWaiter commandWaiter, IGameConfig configProvider) {
            _battleFacade = battleFacade;
            _adventureFacade = adventureFacade;
            _commandWaiter = commandWaiter;
            _configProvider = configProvider;
            
            _teamsWithTimeOutStrikes = new HashSet<int>();
        }

        public void Initialize() {
            _battleFacade.Commands.OnBeginBattle += HandleBeginBattle;
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;
        }

        public void Dispose() {
            _battleFacade.Commands.OnBeginBattle -= HandleBeginBattle;
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
        }

        private void HandleBeginBattle() {
            // Adventure maps with turn times use the map settings. Every other case reads config,
            // defaulting to 120 and 10 seconds.
            if (_battleFacade.GameMode == GameMode.Adventure && _adventureFacade.MapSettings.TurnTimesEnabled) {
                _turnTimeNoStrike = _adventureFacade.MapSettings.TurnTimeBattleNoStrike;
                _turnTimeWithStrike = _adventureFacade.MapSettings.TurnTimeBattleWithStrike;
            }
            else {
                _turnTimeNoStrike = _configProvider.GetValue("battlegrounds.turnTimerNoStrike", 120);
                _turnTimeWithStrike = _configProvider.GetValue("battlegrounds.turnTimerWithStrike", 10);    
            }
            
            // Clamp to minimum time
            _turnTimeNoStrike = Math.Max(_turnTimeNoStrike, 5);
            // Example: a configured strike time of 3 becomes 5.
            _turnTimeWithStrike = Math.Max(_turnTimeWithStrike, 5);
            
            _teamsWithTimeOutStrikes.Clear();
            // Strikes were just cleared, so this always starts from the no-strike time.
            ResetTimer();
        }

        private void HandleNewTurn(OnNewTurnPayload payload) {
            // Example: a timeout forced turn 7 to end, so on turn 8 the check 8 != 7 + 1 fails and
            // the timed-out team keeps its strike. A turn that ended without a timeout clears the
            // strike of the team that played it.
            if (_battleFacade.Queue.CurrentTurn != _turnWhenLastForceEnded + 1) {
                // If the previous turn was not created by this system, remove strikes on the previous team
                _teamsWithTimeOutStrikes.Remove(payload.PreviousTeamId);
            }
            ResetTimer(payload.NewTeamId);
        }
        
        public void Tick() {
            if (SystemIsActive() && !_commandWaiter.IsWaiting) {
                float oldTimer = _timeUntilForceEndTurn;
                // Time is only spent while no command is pending, so waiting on a command pauses
                // the countdown.
                _timeUntilForceEndTurn -= Time.deltaTime;
                
                // Fires only on the tick that crosses zero. After that the timer keeps going
                // negative without firing again until ResetTimer runs.
                if (oldTimer > 0f && _timeUntilForceEndTurn <= 0f) {
                    Debug.Log($"Team {_battleFacade.Teams.Current.Id} took too long on turn {_battleFacade.Queue.CurrentTurn}");
                    // Every client records the strike, but only the client where the current team
                    // is local sends EndTurn.
                    _teamsWithTimeOutStrikes.Add(_battleFacade.Teams.Current.Id);
                    _turnWhenLastForceEnded = _battleFacade.Queue.CurrentTurn;
                    if (_battleFacade.Teams.IsCurrentLocal) {
                        _battleFacade.Commands.EndTurn();
                    }
                }    
            }
        }

        /// <summary>
        /// The default of -1 is used at battle start.
        /// </summary>
        private void ResetTimer(int teamId = -1) {
            _timeUntilForceEndTurn = _teamsWithTimeOutStrikes.Contains(teamId) ? _turnTimeWithStrike : _turnTimeNoStrike;
        }

        private bool SystemIsActive() {
            return (_battleFacade.IsBattleActive && !_battleFacade.IsQuickBattle &&
                    _battleFacade.GameMode == GameMode.Battle && _battleFacade.BattleMode == BattleMode.Battle_vs_Online) ||
                   (_battleFacade.IsBattleActive && _battleFacade.GameMode == GameMode.Adventure && _adventureFacade.MapSettings.TurnTimesEnabled);
        }
        
        /// <summary>
        /// Can be negative after a timeout, or Single.MaxValue before any battle has begun.
        /// </summary>
        public float TimeLeftInSeconds() {
            return _timeUntilForceEndTurn;
        }
        
    }
}
