/*
 * Scores and names an AI option that marches a commander toward the position held by the inherited
 * MoveAction, with a single consideration fixing the score at Always. It differs from the
 * avoid-threat option only in that score and in its debug name. The region is again found by
 * looking up the move target in the injected terrain.
 */
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class CommanderMarchOption : MoveAndInteractOption, IAiOptionDebugDetails
    {
        [Inject] private IAiTerrain _aiTerrain;

        public override int InitialPoolCount => 1;

        protected override void AdditionalConsiderations()
        {
            Consider("Base score and rank", _ =>
            {
                var calculation = TakeCalculation();
                calculation.Score = AiUtilityScore.Always;
                return calculation;
            });
        }

        /// <summary>
        /// Returns null after logging a warning when the move action has no target position.
        /// </summary>
        protected override IRegion<AdventureRegionData> GetOptionRegion()
        {
            if (MoveAction.Position.HasValue)
            {
                return _aiTerrain.GetRegion(MoveAction.Position.Value);
            }

            UnityEngine.Debug.LogWarning("Could not find which region " + Name + " has its target in");
            return null;
        }

        public override string Name => $"March with {PrettyDebug(Commander)} towards {Position}";
        public override byte Icon => AiDebuggerIcon.movement;
        public override Vector2Int? Position => MoveAction.Position;
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}
