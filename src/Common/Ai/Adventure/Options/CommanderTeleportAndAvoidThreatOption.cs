/*
 * Scores a teleport used to escape a threat, built on MoveAndInteractOption with a
 * CommanderTeleportAction on a map entity's interaction points. Its one consideration gives a
 * medium rank at the AlmostNever score, keeping its score low. The option's position and region
 * follow the move action's position. When that position has no value, GetOptionRegion logs a
 * warning and returns null.
 */
using Fennelia.Utilities.ScriptableObjects.Ai.RequestIds;
using Fennelia.UtilityAI;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public class CommanderTeleportAndAvoidThreatOption : MoveAndInteractOption, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		private IMapEntity _mapEntity;

		public override int InitialPoolCount => 1;

		/// <summary>
		/// The entity must carry an IInteractableComponent, whose interaction points become the
		/// move targets.
		/// </summary>
		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, CommanderTeleportAction action)
		{
			_mapEntity = mapEntity;
			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints,
				action);
		}

		public override void Reset()
		{
			base.Reset();
			_mapEntity = null;
		}

		protected override void AdditionalConsiderations()
		{
			Consider("Base score and rank", _ =>
			{
				var takeCalculation = TakeCalculation(AiRanking.Medium);
				// AlmostNever keeps this option's score low compared with the Always score used by
				// the other move-and-interact options.
				takeCalculation.Score = (float)AiUtilityScore.AlmostNever;
				return takeCalculation;
			});
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			// The region comes from where the move action is headed, not from the entity's own
			// position.
			if (MoveAction.Position.HasValue)
			{
				return _aiTerrain.GetRegion(MoveAction.Position.Value);
			}

			UnityEngine.Debug.LogWarning(("Could not find which region " + Name + " has its target in"));
			return null;
		}

		public override string Name =>
			$"Teleport and avoid threat with {PrettyDebug(Commander)} towards {Position}";

		public override byte Icon => AiDebuggerIcon.movement;
		public override Vector2Int? Position => MoveAction.Position;
		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
	}
}
