/*
 * Scripted option that sends a commander to a map entity and runs a caller-supplied action there.
 * The destination points come from the entity's IInteractableComponent, and the base keeps its
 * default zone-of-control coverage check.
 */
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class ScriptedCommanderMoveAndConquerMapEntityOption : ScriptedCommanderMoveAndActOption, IReinitializable<ICommanderState, IMapEntity, IAiAction>, IAiOptionDebugDetails
    {
        private IMapEntity _mapEntity;

        public override int InitialPoolCount => 4;

        /// <summary>
        /// The entity must have an IInteractableComponent, since GetComponent is dereferenced
        /// directly. Its CalculatedInteractionPoints become the move targets, and the action runs
        /// only once the commander is standing next to one of them.
        /// </summary>
        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, IAiAction action)
        {
            _mapEntity = mapEntity;
            base.Reinitialize(commander, mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints, action);
        }

        public override string Name => "(Scripted) Move Wielder " + PrettyDebug(Commander) + " towards and attack building " + PrettyDebug(_mapEntity);
        
        public override byte Icon => AiDebuggerIcon.meleeAttack;

        public override int TeamId => Commander.TeamId;

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}
