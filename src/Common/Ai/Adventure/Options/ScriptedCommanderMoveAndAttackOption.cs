/*
 * Scripted option that sends a commander toward another commander and attacks it. Reinitialize
 * builds a pooled CommanderAttackAction and then gives the base the target's zone-of-control
 * points as the interaction points. The base then moves the commander and runs the attack only
 * when it is standing next to one of those points after moving.
 */
using System.Linq;
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class ScriptedCommanderMoveAndAttackOption : ScriptedCommanderMoveAndActOption, IReinitializable<ICommanderState, ICommanderState>, IAiOptionDebugDetails
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commanderToAttack;
        private CommanderAttackAction _attackAction;
        
        public override int InitialPoolCount => 4;
        /// <summary>
        /// Overrides the base default of true, so the move action is built with this
        /// zone-of-control coverage check turned off.
        /// </summary>
        protected override bool CheckIfZoCCoversInteractionPoints => false;
        
        /// <summary>
        /// _commanderToAttack must be assigned before the base call, because its Id is read to
        /// fetch the zone-of-control points. Those points are converted to Vector2Int for the move
        /// action.
        /// </summary>
        public void Reinitialize(ICommanderState commander, ICommanderState commanderToAttack)
        {
            _commanderToAttack = commanderToAttack;
            _attackAction = AiPool.Action.Take<CommanderAttackAction>();
            _attackAction.Reinitialize(commander, commanderToAttack);
            Reinitialize(commander, 
                _adventureFacade.Commanders.GetZoneOfControlPoints(commander.TeamId, _commanderToAttack.Id).Select(x => x.ToVector2Int()).ToArray(), 
                _attackAction);
        }

        /// <summary>
        /// The base reset clears the commander and the move and act actions, and this clears the
        /// target and the attack action.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _commanderToAttack = null;
            _attackAction = null;
        }

        public override string Name => "(Scripted) Move Wielder " + PrettyDebug(Commander) + " towards and attack wielder " + PrettyDebug(_commanderToAttack);

        public override byte Icon => AiDebuggerIcon.meleeAttack;

        public override int TeamId => Commander.TeamId;

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}
