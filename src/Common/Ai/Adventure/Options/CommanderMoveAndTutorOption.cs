/*
 * Scores moving a commander to another commander to tutor it, and keeps the option only when the
 * two already stand next to each other. Reinitialize takes a pooled CommanderTutorAction, points
 * it at both commanders, and targets the other commander's single position. The one consideration
 * gives a high rank at the Always score when adjacent and throws the option away otherwise.
 */
using Fennelia.Utilities.ScriptableObjects.Ai.RequestIds;
using Fennelia.UtilityAI;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

// ReSharper disable VariableHidesOuterVariable

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public class CommanderMoveAndTutorOption : MoveAndInteractOption,
		IReinitializable<ICommanderState, ICommanderState>, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		private ICommanderState _otherCommander;

		public override int InitialPoolCount => 4;

		/// <summary>
		/// The tutor action's own CanExecute is checked first, then the base move-and-interact
		/// checks.
		/// </summary>
		public override bool CanExecute => InteractAction.CanExecute && base.CanExecute;

		public void Reinitialize(ICommanderState commander, ICommanderState otherCommander)
		{
			_otherCommander = otherCommander;
			// The action is set up before the base call, since the base receives it as the
			// interact action.
			CommanderTutorAction action = AiPool.Action.Take<CommanderTutorAction>();
			action.Reinitialize(commander, _otherCommander);
			Reinitialize(commander, otherCommander.Position, action);
		}

		public override void Reset()
		{
			base.Reset();
			_otherCommander = null;
		}

		protected override void AdditionalConsiderations()
		{
			// No medium fallback: without adjacency the option is always discarded, so it never
			// causes movement.
			Consider("Only tutor if already neighbour", _ =>
			{
				if (IsStandingNextTo)
				{
					UtilityCalculation result = TakeCalculation(AiRanking.Medium);
					result.Score = (float)AiUtilityScore.Always;
					result.Rank = AiRanking.High;
					return result;
				}

				return UtilityCalculation.ThrowAway;
			});
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			return _aiTerrain.GetRegion(_otherCommander);
		}

		public override Vector2Int? Position => _otherCommander.Position;

		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
		public override byte Icon => AiDebuggerIcon.wielderPowerup;

		public override string Name =>
			"Move " + PrettyDebug(Commander) + " towards (" + PrettyDebug(_otherCommander) + ") for tutoring";
	}
}
