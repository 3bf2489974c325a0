/*
 * Turns a team's holding of one resource into a need score: the less it holds against an ample
 * amount, the higher the need. Reinitialize captures the wallet entry once, and Calculate reads
 * the amount from that captured entry.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class WalletNeedCalculator : AbstractPoolableAdventureCalculator,
        IReinitializable<ITeamState, ResourceType>
    {
        [Inject]
        private IAiExpenses _expenses;
        
        private ITeamState _team;
        private Resource _currentWallet;
        private ResourceType _resourceType;
        
        public override int InitialPoolCount => 4;
        
        public void Reinitialize(ITeamState team, ResourceType resourceType)
        {
            _team = team;
            _currentWallet = _team.Resources.GetResource(resourceType);
            _resourceType = resourceType;
        }
        
        public override void Reset()
        {
            _team = null;
            _currentWallet = null;
        }
        
        public override void Calculate()
        {
            // We invert here because the less money we have, the more we need.
            AiUtilityScore score = default(AiUtilityScore).SetClamped(_currentWallet.Amount / AmpleAmount).Invert().EvaluateCurve(Fennelia.Utilities.Curves.Type.EaseOutQuad);
            NeedScore = score.ClampBetween(AiUtilityScore.AlmostNever, AiUtilityScore.Often);
        }
        
        /// <summary>
        /// Returns 0 when no wallet is bound, for example after Reset.
        /// </summary>
        public float CurrentAmount => _currentWallet?.Amount ?? 0f;
        
        private float AmpleAmount
        {
            get
            {
                var expense = _expenses.GetExpense(_team, _resourceType, AiExpenseType.NonRecurring);
                // When non-recurring expenses are pending, the target is the ample amount plus
                // those expenses; otherwise it is the moderate amount alone. For example, an
                // expense of 500 gives AmpleAmount() plus 500.
                return (expense > 0 ? _resourceType.AmpleAmount() : _resourceType.ModerateAmount()) + expense;
            }
        }
    }
}
