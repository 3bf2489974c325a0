/*
 * Scores a plan for a commander to walk to a teleporting map entity's interaction points and use
 * it, on top of MoveAndInteractOption. Reinitialize records the entity and the region holding the
 * teleport action's target position, then passes the interaction points and action to the base.
 * Three considerations follow. The first requires the commander to be in transit with this entity
 * as its transit position. The second requires the region id reported for the commander's nearest
 * safe path to match the teleport's destination region. The third sets a medium rank. After
 * interaction the blackboard marks the transit as reached, and Reset clears both fields before the
 * instance is pooled again.
 */
using System;
using Fennelia.Utilities.ScriptableObjects.Ai.RequestIds;
using Fennelia.UtilityAI;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public class CommanderMoveAndTeleportOption : MoveAndInteractOption,
		IReinitializable<ICommanderState, IMapEntity, CommanderTeleportAction>, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		private IMapEntity _mapEntity;

		/// <summary>
		/// Region that contains the teleport's landing position; the path check compares its Id
		/// against the region the commander's planned route crosses into.
		/// </summary>
		private IRegion<AdventureRegionData> _destinationRegion;

		public override int InitialPoolCount => 4;

		/// <summary>
		/// Both fields are set before the base call, and the entity must carry an
		/// IInteractableComponent, whose interaction points become the move targets.
		/// </summary>
		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, CommanderTeleportAction action)
		{
			_mapEntity = mapEntity;
			_destinationRegion = _aiTerrain.GetRegion(action.TargetPosition);

			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints,
				action);
		}

		public override void Reset()
		{
			base.Reset();
			_mapEntity = null;
			_destinationRegion = null;
		}

		protected override void AdditionalConsiderations()
		{
			Consider("Is in transit and teleport is a selected transit position", input =>
			{
				CommanderRegionDecisionInput.Data commanderRegionData = input.CommanderRegion.Get(Commander);
				// Short-circuiting means TransitPosition.Value is only read when IsInTransit is
				// true. Either a commander not in transit or one whose transit point is a
				// different entity drops the option.
				if (!commanderRegionData.IsInTransit || !_mapEntity.Position.Equals(commanderRegionData.TransitPosition.Value))
				{
					return UtilityCalculation.ThrowAway;
				}

				return UtilityCalculation.Indifferent;
			});

			Consider("Check that the teleport leads to the correct region", input =>
			{
				var data = input.CommanderRegion.Get(Commander);
				// Path runs from the commander's current region to its selected region by way of
				// its high-value position, as tracked per commander in the region input.
				var nearestPath = input.NearestSafeRegionPath.Get(Commander, data.CurrentRegion, data.SelectedRegion,
					data.HighValuePosition);

				// Only the region id output is used here; the other outputs are discarded and a
				// fresh empty collection is passed in.
				input.Terrain.TryGetTransitObjects(Commander, nearestPath.Path, new(),
					out _, out _, out int regionId, out _, out _);

				// For example, if the path's transit leads into region 7 and this teleport lands
				// in region 7, the option stays; any other id throws it away.
				if (regionId == _destinationRegion.Id)
				{
					return UtilityCalculation.Indifferent;
				}

				return UtilityCalculation.ThrowAway;
			});

			// Earlier considerations only keep or discard the option, so this one supplies its
			// rank.
			Consider("Set rank to medium", _ =>
			{
				return TakeCalculation(AiRanking.Medium);
			});
		}

		protected override void AfterInteract()
		{
			Blackboard.FlagTransitAsReached(Commander);
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			// If we're at a transit position: it doesn't matter what it should be, at the time of selecting the option,
			// it'll always be the source, as that's our current point.
			return _aiTerrain.GetRegion(_mapEntity);
		}

		public override string Name => "Move " + PrettyDebug(Commander) + " towards (" + PrettyDebug(_mapEntity) + ") and teleport";
		public override byte Icon => AiDebuggerIcon.interact;
		public override Vector2Int? Position => _mapEntity.Position;

		/// <summary>
		/// A new Details object is built on each access and reads the option's live Score, Rank and
		/// action when drawn.
		/// </summary>
		public IDetails DebugDetails => new Details(this);

		public class Details : IDetails
		{
			private readonly CommanderMoveAndTeleportOption _teleportOption;
			private readonly string _message;

			public DetailsFrame Frame => DetailsFrame.Bottom;
			public bool IsSecondary { get; set; }

			public Details(CommanderMoveAndTeleportOption teleportOption)
			{
				_teleportOption = teleportOption;
			}

			/// <summary>
			/// Draw order is heading, score and rank, then the interact action's own details if it
			/// provides them (otherwise just its type name), then the consideration breakdown.
			/// </summary>
			public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
			{
				drawer.AddText("Move towards and teleport", FontType.H3, HorizontalAlignment.Center,
					VerticalAlignment.Bottom);

				drawer.AddEntry(null, "Score", _teleportOption.Score.ToString());
				drawer.AddEntry(null, "Rank", _teleportOption.Rank.ToString());

				if (_teleportOption.InteractAction is IAiOptionDebugDetails debugDetails)
				{
					debugDetails.DebugDetails.Draw(drawer, loc);
				}
				else
				{
					drawer.AddText(_teleportOption.InteractAction.GetType().Name, FontType.H5,
						HorizontalAlignment.Center, VerticalAlignment.Bottom);
				}

				NormalisedScoreAiDebugDetails.DrawConsiderations(_teleportOption, drawer, loc);
			}
		}
	}
}
