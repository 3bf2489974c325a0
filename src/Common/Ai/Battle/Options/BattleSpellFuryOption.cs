/*
 * The AI casts Fury only as a must-cast: FindTargets always declines and ExtraGoodToCast is always
 * false. FindMustCastTargets requires that the team is not at low aggression and has at least one
 * melee-only troop. All such troops must be able to attack in melee, and their max damage must sum
 * to at least 100. These troops must also all act before the next enemy in the queue, and each
 * must have an enemy in melee reach. On success the method returns true with null targets.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellFuryOption : AbstractBattleCastSpellOption
    {
        private const int MinDamageForMustCast = 100;
        
        public BattleSpellFuryOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, 
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) 
            : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Fury;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            var aggressorBlackboardObject = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId);
            if (aggressorBlackboardObject.LowAggression)
            {
                targets = null;
                return false;
            }
            
            targets = null;

            var allies = BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId)
                .Where(t => t.GetIsMelee() && !t.GetIsRanged()).ToList();

            if (allies.Count == 0)
                return false;
            
            if (!allies.All(t => t.GetCanAttackMelee(false)))
                return false;
            
            // Example: three melee allies with max damage 40, 30 and 20 sum to 90, which is below
            // 100, so there is no must-cast.
            var attack = allies.Sum(t => t.Stats.Damage.GetValue().max);
            if (attack < MinDamageForMustCast)
                return false;

            // Counts melee-only allied entries at the front of the queue, stopping at the first
            // enemy entry. A count below the number of melee-only allies means some of them would
            // act after an enemy.
            var counter = 0;
            for (var i = 0; i < BattleFacade.Queue.Count; i++)
            {
                var troop = BattleFacade.Troops.Get(BattleFacade.Queue[i].Id);
                if (troop.TeamId != Commander.TeamId)
                    break;

                if (troop.GetIsMelee() && !troop.GetIsRanged()) 
                    counter++;
            }

            if (counter < allies.Count)
                return false;

            return allies.All(t => BattleFacade.Level.AllEnemiesWithinMeleeReach(t, false, 0).Any());
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
