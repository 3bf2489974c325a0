/*
 * Scores the AI option to build a SmallGoldGenerator1 from a 0.15 base score and the team's
 * per-turn gold surplus. A non-positive surplus scores 0.3. A positive surplus scores 0.2 only
 * when it is at most a fifth of the gold income that remains once the surplus is subtracted;
 * otherwise it returns Indifferent.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class SmallGoldGenerator1BuildingOption : AbstractBuildingOption
    {
        public SmallGoldGenerator1BuildingOption(Common.Gamestate.ICommonAdventureFacade adventureFacade,
            IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable) { }

        protected override Common.Adventure.ConvertTownBuildingType BuildingType =>
            Common.Adventure.ConvertTownBuildingType.SmallGoldGenerator1;

        protected override void AdditionalConsiderations()
        {
            SetBaseScore(0.15f);
            Consider("Need Gold", input =>
            {
                var score = 0f;
                var teamPredicaments = input.Predicaments.Get(_team.Id);
                var goldSurplus = teamPredicaments.TurnResourceSurplus[ResourceType.Gold];

                if (goldSurplus > 0)
                {
                    // Prefer a new gold mine if the one we already have only produces a small proportion of our total
                    var currentIncome = _adventureFacade.Teams.GetIncome(_team.Id, ResourceType.Gold).Amount - goldSurplus;
                    // With no remaining income the ratio is taken as 1, which returns Indifferent.
                    // For income 1000 and surplus 100, 100 / 900 ≈ 0.11 scores 0.2. For surplus
                    // 300, 300 / 700 ≈ 0.43 returns Indifferent.
                    var proportionOfIncome = currentIncome == 0 ? 1f : (float)goldSurplus / currentIncome;
                    if(proportionOfIncome > 0.2f)
                        return UtilityCalculation.Indifferent;
                    score += 0.2f;
                }
                else
                {
                    score += 0.3f;
                }

                var calc = TakeCalculation(40);
                calc.Score = score;
                return calc;
            });
        }

        protected override bool CanSaveFor => true;
    }
}
