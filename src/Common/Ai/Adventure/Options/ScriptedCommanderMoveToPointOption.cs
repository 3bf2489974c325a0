/*
 * Scripted move-only option. Reinitialize passes a null action, so the base treats it as movement
 * only and never interacts. After the base moves the commander, Execute checks whether it has
 * arrived at the target. If so, it sends a request to disable the move-to-point behaviour for that
 * commander and point.
 */
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using static SongsOfConquest.Common.Ai.Adventure.Consideration;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class ScriptedCommanderMoveToPointOption : ScriptedCommanderMoveAndActOption, IReinitializable<ICommanderState, Vector2Int>, IAiOptionDebugDetails
    {
        [Inject]
        private ICommandProcessor _commandProcessor;

        public override int InitialPoolCount => 4;
        
        protected override bool CheckIfZoCCoversInteractionPoints => false;
        
        public void Reinitialize(ICommanderState commander, Vector2Int targetPosition)
        {
            Reinitialize(commander, targetPosition, null);
        }

        public override Async Execute()
        {
            // The base result is precompleted, so the arrival check below sees the position after
            // the move.
            var result = base.Execute();

            // First() needs at least one position. The single target from Reinitialize is wrapped
            // by the base into a one-element array.
            var dist = MoveAction.PotentialPositions.First();
            
            if (Commander.Position == dist)
            {
                _commandProcessor.SendRequest(new Common.Adventure.Commands.DisableMoveToPointBehaviorCommand.Request(Commander.Id, dist));
            }
            
            return result;
        }

        public override string Name => $"(Scripted) Move Wielder {PrettyDebug(Commander)} towards {MoveAction.PotentialPositions.First()}";

        public override byte Icon => AiDebuggerIcon.movement;

        public override int TeamId => Commander.TeamId;

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}
