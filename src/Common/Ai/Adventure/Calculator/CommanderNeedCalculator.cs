/*
 * Scores how much a team wants to buy a particular commander. The score is 0 when the Misc AI
 * budget cannot pay the blueprint cost. Otherwise it is the product of how much room is left under
 * the commander population cap and a penalty for already owning that commander, clamped through
 * AiUtilityScore.Clamped.
 */
using System.Linq;
using JetBrains.Annotations;
using Fennelia.GameConfig;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class CommanderNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ITeamState, CommanderReference>
    {
        private ICommonAdventureFacade _adventureFacade;
        private IGameConfig _config;
        private IWielderLookup _wielderLookup;
        
        private ITeamState _team;
        private CommanderReference _commanderToPurchase;

        public override int InitialPoolCount => 1;

        public CommanderNeedCalculator(ICommonAdventureFacade adventureFacade, IGameConfig config, IWielderLookup wielderLookup)
        {
            _adventureFacade = adventureFacade;
            _config = config;
            _wielderLookup = wielderLookup;
        }

        public void Reinitialize(ITeamState team, CommanderReference commanderToPurchase)
        {
            _team = team;
            _commanderToPurchase = commanderToPurchase;
        }

        public override void Calculate()
        {
            // Example: 3 commanders, cap 4 and one copy already owned gives (1 − 2/4) × 0.75 =
            // 0.375.
            NeedScore = CanAfford ? AiUtilityScore.Clamped(CommandersCountScore * AlreadyOwnScore) : 0;
        }

        private float CommandersCountScore
        {
            get
            {
                // One is subtracted from the team's commander count before it is compared with the
                // cap. A team with no commanders gives −1, which Clamp01 turns into a full score
                // of 1.
                var commandersCount = _adventureFacade.Commanders.GetForTeam(_team.Id, false).Length - 1;
                // Raised to at least 1 so that a cap of 0 or less cannot cause a division by zero.
                var commanderCap = Mathf.Max(1, _team.Stats.CommanderPopulationCap.GetValue());
                return 1f - Mathf.Clamp01((float) commandersCount / commanderCap);
            }
        }

        private bool CanAfford
        {
            get
            {
                var blueprint = _wielderLookup.Get(_commanderToPurchase);
                // Only the Misc budget area is checked, not the team's whole treasury.
                return _team.Ai.Budget.Get(AiBudget.BudgetArea.Misc).CanAffordCost(blueprint.Cost);
            }
        }

        private float AlreadyOwnScore
        {
            get
            {
                // Owning the commander once or several times gives the same 0.75 penalty; the
                // number of copies does not matter.
                var teamCommanders = _adventureFacade.Commanders.GetForTeam(_team.Id, false).Where(x => x.Reference == _commanderToPurchase).ToArray();
                if (!teamCommanders.Any())
                {
                    return 1;
                }

                return 0.75f;
            }
        }
    }
}
