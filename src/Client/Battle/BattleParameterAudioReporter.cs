/*
 * Reports the current army balance to the sound system as the RTPC "Battle_CurrentArmyValue".
 * Initialize subscribes to battle damage events and marks the value dirty. Only damage that kills
 * at least one troop marks it dirty again. Tick recomputes the value at most once per frame while
 * it is dirty. Dispose removes the subscription.
 */
using System;
using System.Linq;
using Fennelia.Sound;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    public class BattleParameterAudioReporter : IInitializable, IDisposable, ITickable
    {
        [Inject] private IClientBattleFacade _battleFacade;
        [Inject] private ISoundManager _soundManager;
        [Inject] private IThreatLevelUtility _threatLevelUtility;

        /// <summary>
        /// Several kills in one frame set this flag, and together they cause only one recomputation
        /// on the next Tick.
        /// </summary>
        private bool _isDirty;

        public void Tick()
        {
            if (!_isDirty)
            {
                return;
            }
            
            CalculateAndReport();
            // The flag is cleared even when CalculateAndReport returned early, so nothing is
            // retried until the next kill.
            _isDirty = false;
        }

        private void CalculateAndReport()
        {
            // With no commanders, nothing is reported.
            if (_battleFacade.Commanders.All.Count() == 0)
            {
                return;
            }
            
            // No value is sent when there is no current commander.
            var currentWielder = _battleFacade.Commanders.Current;
            if (currentWielder != null)
            {
                var otherWielder = _battleFacade.Commanders.All.First(w => w.Id != currentWielder.Id);
                var troopsStrength = CalculateTroopsStrength(currentWielder, otherWielder); 
                _soundManager.SetRTCPValue("Battle_CurrentArmyValue", troopsStrength);
            }
        }
        
        private float CalculateTroopsStrength(ICommanderState currentWielder, ICommanderState otherWielder)
        {
            // Turns the threat into strength; for example, a threat value of 0.3 reports 0.7.
            return 1 - GetThreatLevel(currentWielder, otherWielder);
        }

        /// <summary>
        /// Only living troops of each commander's team are counted. The current commander is
        /// treated as defending and the other commander as attacking.
        /// </summary>
        private float GetThreatLevel(ICommanderState defendingWielder, ICommanderState attackingWielder)
        {
            
            var friendlies = _battleFacade.Troops.GetAliveTroopsForTeam(defendingWielder.TeamId).Cast<ICommonTroopState>().ToArray();
            var enemies = _battleFacade.Troops.GetAliveTroopsForTeam(attackingWielder.TeamId).Cast<ICommonTroopState>().ToArray();
            return _threatLevelUtility.GetThreatLevel(defendingWielder, friendlies, attackingWielder, enemies).threatValue;
        }

        public void Initialize()
        {
            _battleFacade.Commands.OnDamage += HandleTroopDamaged;
            _isDirty = true;
        }

        public void Dispose()
        {
            _battleFacade.Commands.OnDamage -= HandleTroopDamaged;
        }

        private void HandleTroopDamaged(OnDamagePayload payload)
        {
            // Damage that kills nothing leaves the reported value unchanged.
            if (payload.Result.Kills <= 0)
            {
                return;
            }
            
            _isDirty = true;
        }
    }
}
