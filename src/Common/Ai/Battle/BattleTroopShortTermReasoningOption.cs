/*
 * Concrete short-term troop option whose preparation hook completes at once, so Execute goes
 * straight to the troop's reasoning action. Its single consideration always yields score 100 and
 * rank 10.
 */
using Fennelia.UtilityAI;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class BattleTroopShortTermReasoningOption : AbstractBattleTroopShortTermReasoningOption
    {
        protected override void InitConsiderations()
        {
            Consider("Always choose late", _ =>
            {
                var calc = TakeCalculation(40);
                calc.Score = 100f;
                calc.Rank = 10;
                return calc;
            });
        }

        protected override Async BeforeShortTerm() => Async.MakePrecompleted();
    }
}
