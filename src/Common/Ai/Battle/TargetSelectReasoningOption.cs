/*
 * Battle AI option that, when chosen, records on the blackboard which troop an acting troop
 * prefers to target. Instances are reused from a pool. Reinitialize sets the acting troop, the
 * target and the consideration provider, and Reset clears the troops. InitConsiderations scores
 * the choice with a base score, a suicide-risk score and whatever considerations the provider
 * adds. Execute replaces any earlier selection by the same acting troop with a new entry stamped
 * with the current round and attack mode, and it completes at once.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.UtilityAI.Settings;
using System.Linq;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Ai.Battle.Options;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class TargetSelectReasoningOption : PoolableBattleOption, IReinitializable<IBattleTroopState,IBattleTroopState,EditableConsiderationProvider>
    {
        [Inject] private ICommonBattleFacade _battleFacade;

        private IBattleTroopState _actingTroop;
        private IBattleTroopState _targetTroop;
        private EditableConsiderationProvider _editableConsiderationProvider;
        private SelectedTargetBlackboardObject.TargetAttackMode AttackMode { get; set; }

        public sealed override Async Execute()
        {
            // Removing first keeps at most one selection per attacking troop on the blackboard.
            RemoveExistingTargetBlackboardObjects();
            
            AddTargetSelectedBlackboardObject();

            return Async.MakePrecompleted();
        }

        private void AddTargetSelectedBlackboardObject()
        {
            Blackboard.AddObject(new SelectedTargetBlackboardObject(_actingTroop.Id, _actingTroop.TeamId, _targetTroop.Id, _battleFacade.Queue.CurrentRound, AttackMode));
        }

        private void RemoveExistingTargetBlackboardObjects()
        {
            Blackboard.GetObjects<SelectedTargetBlackboardObject>().Where(o => o.AttackingTroopId == _actingTroop.Id).ForEach(o => Blackboard.RemoveObject(o));
        }

        /// <summary>
        /// Must be called before InitConsiderations, Execute or the overridden properties, since
        /// all of them dereference these fields.
        /// </summary>
        public void Reinitialize(IBattleTroopState attackingTroop, IBattleTroopState targetTroop, EditableConsiderationProvider editableConsiderationProvider)
        {
            _actingTroop = attackingTroop;
            _targetTroop = targetTroop;
            _editableConsiderationProvider = editableConsiderationProvider;
        }

        public override void Reset()
        {
            base.Reset();
            
            // The provider is not cleared here; the next Reinitialize overwrites it.
            _actingTroop = null;
            _targetTroop = null;
        }

        protected sealed override void InitConsiderations()
        {
            Consider("Base score", input =>
            {
                var calc = TakeCalculation();
                calc.Score = input.Defines.Considerations.LongTerm.TargetSelection.BaseScore;
                return calc;
            });
            // Risk is flagged only when the target can retaliate, carries Entangled, and its
            // previewed melee retaliation could kill the whole acting stack. For example, an
            // acting size of 10 against a preview max of 12 gives 10 - 12 = -2 <= 0, so the risk
            // score applies; a max of 9 gives 1, and the result is indifferent.
            Consider("Suicide risk", input =>
            {
                bool hasSuicideRisk = false;
                if (_targetTroop.GetCanRetaliate())
                {
                    if (_targetTroop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.Entangled))
                    {
                        // The preview treats the target as attacker and the acting troop as
                        // defender, using both full stack sizes.
                        var report = input.BattleFacade.Troops.GetAttackPreview(_targetTroop, _actingTroop,
                            DamageType.Melee,
                            _targetTroop.Stats.Size, _actingTroop.Stats.Size);

                        if (_actingTroop.Stats.Size - report.KillRange.max <= 0)
                        {
                            hasSuicideRisk = true;
                        }
                    }
                }

                if (!hasSuicideRisk)
                {
                    // With no risk, the consideration returns the shared Indifferent result
                    // instead of taking a pooled calculation.
                    return UtilityCalculation.Indifferent;
                }
                
                var calc = TakeCalculation();
                calc.Score = input.Defines.Considerations.LongTerm.TargetSelection.SuicideRiskScore;
                return calc;
            });

            // The context carries only the two troops; its other two slots are left null.
            var context = new BattleOptionContext(_actingTroop, _targetTroop, null, null);
            // The provider appends its own considerations to this option, drawing from the same AI
            // pool.
            _editableConsiderationProvider.Populate(this, AiPool, context);
        }

        /// <summary>
        /// Team comes from the acting troop and position from the target, so both throw after Reset
        /// until Reinitialize runs again.
        /// </summary>
        public override int TeamId => _actingTroop.TeamId;
        public override Vector2Int? Position => _targetTroop.Position;

        public override string Name
        {
            get { return $"For {PrettyDebug(_actingTroop)} at {_actingTroop.Position} select {PrettyDebug(_targetTroop)} at {_targetTroop.Position} as preferred target"; }
        }

        public override byte Icon => (byte) IconType.Soldier;
    }
}
