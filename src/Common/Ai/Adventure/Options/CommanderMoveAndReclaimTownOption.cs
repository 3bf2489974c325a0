/*
 * Scores and describes an AI option that moves a commander to a map entity and then runs a given
 * interaction on it, here to reclaim a town. Reinitialize stores the target entity, then hands the
 * entity's interaction points and the interaction action to the base move-and-interact option. The
 * region lookup, the name and the debug details all read that state afterwards.
 */
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [FactoryPriority(2)]
    public class CommanderMoveAndReclaimTownOption : MoveAndInteractOption, IReinitializable<ICommanderState, IMapEntity, IAiAction>, IAiOptionDebugDetails
    {
        [Inject]
        private IAiTerrain _aiTerrain;

        private IMapEntity _mapEntity;

        public override int InitialPoolCount => 8;

        /// <summary>
        /// Must run before the option is scored or displayed. The target entity needs an
        /// IInteractableComponent, whose calculated interaction points are passed to the base
        /// option.
        /// </summary>
        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, IAiAction interactAction)
        {
            _mapEntity = mapEntity;

            var interactionComponent = mapEntity.GetComponent<IInteractableComponent>();
            base.Reinitialize(commander, interactionComponent.CalculatedInteractionPoints, interactAction);
        }

        protected override void AdditionalConsiderations()
        {
            // Adds one consideration that returns a freshly taken calculation without changing its
            // score or multiplier.
            Consider("Set rank to medium", input => TakeCalculation());
        }
        
        protected override IRegion<AdventureRegionData> GetOptionRegion()
        {
            return _aiTerrain.GetRegion(_mapEntity);
        }

        public override byte Icon => AiDebuggerIcon.interact;

        public IDetails DebugDetails => new Details(this);

        public override string Name => "Move " + PrettyDebug(Commander) + " towards " + PrettyDebug(_mapEntity) + " and reclaim it";

        /// <summary>
        /// Null while the base option has no move action.
        /// </summary>
        public override Vector2Int? Position => MoveAction?.Position;
        
        /// <summary>
        /// Debugger panel showing whether the commander is already adjacent, then the score and
        /// rank. It then shows the interaction action's own details when it provides them, or else
        /// just its type name, and finally the considerations.
        /// </summary>
        private class Details : IDetails
        {
            private readonly CommanderMoveAndReclaimTownOption _withOption;
            private readonly string _message;

            public bool IsSecondary { get; set; }
            public DetailsFrame Frame => DetailsFrame.SmallFrame;

            public Details(CommanderMoveAndReclaimTownOption withOption)
            {
                _withOption = withOption;
            }

            public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
            {
                drawer.AddText("Move towards and claim");
                drawer.AddEntry(null, "Next to", _withOption.IsStandingNextTo.ToString());
                drawer.AddEntry(null, "Score", _withOption.Score.ToString());
                drawer.AddEntry(null, "Rank", _withOption.Rank.ToString());
                
                if (_withOption.InteractAction is IAiOptionDebugDetails details)
                {
                    details.DebugDetails.Draw(drawer, loc);
                }
                else
                {
                    drawer.AddText(_withOption.InteractAction.GetType().Name);
                }
                
                NormalisedScoreAiDebugDetails.DrawConsiderations(_withOption, drawer, loc);
            }
        }
    }
}
