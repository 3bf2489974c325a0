/*
 * A fallback option that lets a commander wait. It scores at a very low rank with an AlmostNever
 * score, and when run it hands control to a reusable CommanderReasoningAction.
 */
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Considerations;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderWaitOption : PoolableAdventureOption, IReinitializable<ICommanderState>, IAiOptionDebugDetails
    {
        [Inject]
        private AdventureDecisionInput _decisionInput;

        private CommanderReasoningAction _action;
        private ICommanderState _commander;


        public override Async Execute()
        {
            // A selected region that is no longer valid is removed before the reasoning action
            // runs. The returned Async completes only when that action reports it has finished.
            if (!_decisionInput.IsCurrentlySelectedRegionValid(_commander))
                Blackboard.TryRemoveSelectedRegion(_commander);

            var wait = new Async();
            _action.Execute().Wait(() =>
            {
                wait.Complete();
            });
            return wait;
        }


        protected override void InitConsiderations()
        {
            Consider("Set low rank and score", _ =>
            {
                var calculation = TakeCalculation(CalculationRank.VeryLow);
                calculation.Score = (float)AiUtilityScore.AlmostNever;
                return calculation;
            });
        }


        public void Reinitialize(ICommanderState commander)
        {
            _commander = commander;
            // The action is created only on the first call and is rebound to the new commander on
            // each reuse. Reset keeps it, so a reused instance does not create another one.
            _action ??= AiFactory.Action.Create<CommanderReasoningAction>() as CommanderReasoningAction;
            _action.Reinitialize(_commander);
        }


        public override void Reset()
        {
            base.Reset();
            _commander = null;
        }


        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override string Name => $"Waiting with {PrettyDebug(_commander)})";

        public override int TeamId => _commander.TeamId;
    }
}
