/*
 * Keeps a stack of bacterias on the owning battle troop whose size follows how many enemies it can
 * attack right now. On most battle events it recounts enemies the troop can hit and reach in melee
 * and/or at range, as the settings allow, then adds or removes the per-target bacteria until the
 * number on the troop equals that count.
 */
using System;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Battle;

namespace SongsOfConquest.Server.Bacterias
{
    public class AttackableEnemiesBacteria : AbstractBattleTroopBacteria
    {
        private AttackableEnemiesBacteriaInstaller.Settings _settings;

        public AttackableEnemiesBacteria(IServerBattleFacade battleFacade, AttackableEnemiesBacteriaInstaller.Settings settings)
            : base(battleFacade)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            // Settings are required; the null check above makes every later read of them valid.
            _settings = settings;
        }

        /// <summary>
        /// Overrides the base dispatcher entirely, so none of the base hooks or its kill handling
        /// run. Turn end, waits, rounds, battle end and being attacked or damaged are ignored;
        /// every other event, including moves and turn starts, triggers a recount.
        /// </summary>
        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args)
        {
            switch (type)
            {
                case BacteriaBattleEventType.BattleEnd:
                case BacteriaBattleEventType.BattleTurnEnded:
                case BacteriaBattleEventType.BattleTurnWaitStarted:
                case BacteriaBattleEventType.BattleTurnWaited:
                case BacteriaBattleEventType.BattleRound:
                case BacteriaBattleEventType.BattleTroopWasAttacked:
                case BacteriaBattleEventType.BattleTroopWasDamaged:
                    break;
                default:
                    Refresh();
                    break;
            }
        }

        private void Refresh()
        {
            // An enemy counts once even when both melee and ranged apply: && binds tighter than
            // ||, so each side is its own setting, ability and range test.
            var count = _battleFacade.Troops.GetAllEnemiesOf(BattleTroop.TeamId).Count(enemy =>
                _settings.IncludeMeleeTargets && BattleTroop.GetCanAttackOtherTroopMelee(enemy, true) && BattleCalculator.GetIsWithinRange(BattleTroop, enemy.Position, DamageType.Melee, _battleFacade.Level) ||
                _settings.IncludeRangedTargets && BattleTroop.GetCanAttackOtherTroopRanged(enemy, true) && BattleCalculator.GetIsWithinRange(BattleTroop, enemy.Position, DamageType.Ranged, _battleFacade.Level));

            var bacteriaToAdd = BattleTroop.Bacterias.Where(br => br.BacteriaType == _settings.BacteriaToAddPerTarget);
            var numBacteriasExisting = bacteriaToAdd.Count();
            var caster = _battleFacade.Commanders.Get(BattleTroop.CommanderId);
            // Example: 3 attackable enemies and 1 existing bacteria adds 2, each lasting the
            // entire battle and scaled by the commander's level and spell damage power; with 1
            // enemy and 3 existing the loop does nothing, numToRemove is 2 and the first two
            // matches are removed.
            for (; count > numBacteriasExisting; numBacteriasExisting++)
            {
                BacteriaSystemChangeSet.AddBacteria(BattleTroop.Id, typeof(IBattleTroopState), _settings.BacteriaToAddPerTarget, new BacteriaDuration(BacteriaDurationType.EntireBattle, 0),
                    new BacteriaCasterInformation { ScalingLevel = caster.Level, SpellDamagePowerPercent = caster.Stats.SpellDamagePowerPercent.GetValue() });
            }
            var numToRemove = numBacteriasExisting - count;
            if (numToRemove > 0)
            {
                foreach (var br in bacteriaToAdd.Take(numToRemove))
                {
                    BacteriaSystemChangeSet.RemoveBacteria(BattleTroop.Id, typeof(IBattleTroopState), br);
                }
            }
        }
    }
}
