/*
 * Scores how much a team needs more income of one resource type. Current income is divided by an
 * "ample" target that grows with the AI's recurring expense for that resource; the ratio is
 * inverted so lower income means higher need, then shaped by a curve and clamped. Reinitialize
 * reads the team's income from the facade at that moment, and Reset nulls it, so Reinitialize must
 * be called before Calculate. The pool starts with four instances.
 */
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using System;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class IncomeNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ITeamState, ResourceType>
    {
        //----------------------
        // Constants
        //----------------------
        private const float ExoticResourceNeedBonus = 0.05f;

        //----------------------
        // Inject
        //----------------------
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private IAiExpenses _expenses;
        
        //----------------------
        // Fields
        //----------------------
        private ITeamState _team;
        private Resource _currentWallet;
        private Resource _currentIncome;
        private ResourceType _resourceType;

        //----------------------
        // Properties
        //----------------------
        public override int InitialPoolCount => 4;

        //----------------------
        // Interface: IReinitializable
        //----------------------
        public void Reinitialize(ITeamState team, ResourceType resourceType)
        {
            _team = team;
            _currentIncome = _adventureFacade.Teams.GetIncome(_team.Id, resourceType);
            _resourceType = resourceType;
        }

        public override void Reset()
        {
            _team = null;
            _currentIncome = null;
        }

        public override void Calculate()
        {
            // Steps: income divided by the target, clamped; inverted; plus 0.1 when income is
            // zero; curve; minus 0.05 for gold. The final clamp runs from AlmostNever up to
            // VeryOften for exotic resources or zero income, and up to Often otherwise. For
            // example, income 5 against a target of 20 gives 0.25, which inverts to 0.75 before
            // the curve.
            NeedScore = default(AiUtilityScore)
                .SetClamped(_currentIncome.Amount / AmpleIncome)
                .Invert()
                .Add(_currentIncome.Amount == 0 ? .1f : 0f)
                .EvaluateCurve(ResourceCurve)
                .Add(_resourceType == ResourceType.Gold ? -ExoticResourceNeedBonus : 0f)
                .ClampBetween(AiUtilityScore.AlmostNever, _resourceType.IsExotic() || _currentIncome.Amount == 0 ? AiUtilityScore.VeryOften : AiUtilityScore.Often);

        }

        private float AmpleIncome
        {
            get
            {
                // A positive recurring expense switches the base from the moderate to the ample
                // income and adds the expense on top. For example, an expense of 10 gives the
                // ample income plus 10.
                int expenseForResource = _expenses.GetExpense(_team, _resourceType, AiExpenseType.Recurring);
                return (expenseForResource > 0 ? _resourceType.AmpleIncome() : _resourceType.ModerateIncome()) + expenseForResource;
            }
        }

        /// <summary>
        /// Gold uses the Gamma curve; every other resource uses QuintEaseOut.
        /// </summary>
        private Fennelia.Utilities.Curves.Type ResourceCurve => _resourceType == ResourceType.Gold ? Fennelia.Utilities.Curves.Type.Gamma : Fennelia.Utilities.Curves.Type.QuintEaseOut;
    }
}
