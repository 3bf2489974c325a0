/*
 * Decides whether the AI casts Lethargy; both searches return null targets on success. The
 * must-cast case applies only before round 1 and at very low aggression, and it requires that no
 * enemy can attack anything yet. FindTargets rejects high aggression, and for non-aggressors it
 * also requires that no enemy can attack yet. Both reject a lone enemy with zero movement.
 * ExtraGoodToCast is true for rounds below 3.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellLethargyOption : AbstractBattleCastSpellOption
    {
        private const int MustCastFirstRounds = 1;
        private const int ExtraGoodFirstRounds = 3;

        public BattleSpellLethargyOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, 
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) 
            : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Lethargy;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            // With MustCastFirstRounds at 1, only a current round below 1 can lead to a must-cast.
            if (BattleFacade.Queue.CurrentRound >= MustCastFirstRounds)
                return false;
            
            var aggressorBlackboardObject = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId);
            if (!aggressorBlackboardObject.VeryLowAggression)
                return false;
            
            var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);
            // A single enemy with zero movement rules the cast out.
            var singleEnemy = enemies.Count() == 1 && enemies.First().Stats.Movement.GetValue() == 0;
            if (singleEnemy) 
                return false;

            // Any enemy that already has an attackable target blocks the must-cast.
            foreach (var enemy in enemies)
            {
                if (BattleFacade.Level.AllAttackableEnemies(enemy, true).Any())
                    return false;
            }

            return true;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            var aggressorBlackboardObject = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId);
            
            if (aggressorBlackboardObject.HighAggression)
                return false;
            
            var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);
            var singleEnemy = enemies.Count() == 1 && enemies.First().Stats.Movement.GetValue() == 0;
            if (singleEnemy) 
                return false;

            // Aggressors skip this check and may cast even when enemies can already attack.
            if (!aggressorBlackboardObject.IsAggressor)
            {
                foreach (var enemy in enemies)
                {
                    if (BattleFacade.Level.AllAttackableEnemies(enemy, true).Any())
                        return false;
                }
            }

            return true;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return BattleFacade.Queue.CurrentRound < ExtraGoodFirstRounds;
        }

        protected override bool CanSaveFor => true;
    }
}
