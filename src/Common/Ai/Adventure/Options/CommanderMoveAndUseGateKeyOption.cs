/*
 * Scores moving a commander to a map entity, described as a gate in its debug text, and running
 * the supplied interact action there. Considerations keep the option only when the team needs the
 * entity interacted with and the entity is safe. It then gets a medium rank at the Always score,
 * raised to high when the commander stands next to it. After interaction, every team commander
 * whose transit position is this entity has its transit flagged as reached, not just the acting
 * one.
 */
using System;
using Fennelia.Utilities.ScriptableObjects.Ai.RequestIds;
using Fennelia.UtilityAI;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

// ReSharper disable VariableHidesOuterVariable

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public class CommanderMoveAndUseGateKeyOption : MoveAndInteractOption,
		IReinitializable<ICommanderState, IMapEntity, IAiAction>, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		[Inject]
		private AdventureDecisionInput _decisionInput;

		private IMapEntity _mapEntity;

		public override int InitialPoolCount => 4;

		/// <summary>
		/// The entity is stored before the base call and must carry an IInteractableComponent,
		/// whose interaction points become the move targets.
		/// </summary>
		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, IAiAction action)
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
			Consider("Does team need entity interacted with", input =>
			{
				// Need is judged for the whole team, looked up from the acting commander's team
				// id, not for the commander alone.
				ITeamState team = input.AdventureFacade.Teams.Get(Commander.TeamId);

				if (input.DoesTeamNeedEntityInteractedWith(_mapEntity, team))
				{
					return UtilityCalculation.Indifferent;
				}
				return UtilityCalculation.ThrowAway;
			});

			Consider("Is safe", input =>
			{
				// Unsafe entities are dropped regardless of how much the team needs them.
				if (input.IsSafe(Commander, _mapEntity, true))
				{
					return UtilityCalculation.Indifferent;
				}

				return UtilityCalculation.ThrowAway;
			});

			Consider("Base score and rank", _ =>
			{
				var takeCalculation = TakeCalculation(AiRanking.Medium);
				takeCalculation.Score = (float)AiUtilityScore.Always;
				return takeCalculation;
			});

			Consider("Is standing next to", _ =>
			{
				UtilityCalculation result = UtilityCalculation.Indifferent;
				// Adjacency keeps the Always score but lifts the rank to high, favouring an
				// interaction that needs no further movement.
				if (IsStandingNextTo)
				{
					result = TakeCalculation(AiRanking.Medium);
					result.Score = (float)AiUtilityScore.Always;
					result.Rank = AiRanking.High;
				}
				return result;
			});
		}

		protected override void AfterInteract()
		{
			// Every commander returned for the team is checked, so one interaction can complete
			// transit for several of them.
			foreach (ICommanderState commander in
			         _decisionInput.AdventureFacade.Commanders.GetForTeam(Commander.TeamId, true, false))
			{
				var regionData = _decisionInput.CommanderRegion.Get(commander);
				// Short-circuiting means TransitPosition.Value is only read for commanders that
				// are in transit.
				if (regionData.IsInTransit && _mapEntity.Position.Equals(regionData.TransitPosition.Value))
				{
					Blackboard.FlagTransitAsReached(commander);
				}
			}
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			return _aiTerrain.GetRegion(_mapEntity);
		}

		public override string Name =>
			"Move " + PrettyDebug(Commander) + " towards (" + PrettyDebug(_mapEntity) + ") and open a gate";

		public override byte Icon => AiDebuggerIcon.interact;

		public override Vector2Int? Position => _mapEntity.Position;

		/// <summary>
		/// A new Details object is built on each access and reads the option's live Score, Rank and
		/// action when drawn.
		/// </summary>
		public IDetails DebugDetails => new Details(this);

		public class Details : IDetails
		{
			private readonly CommanderMoveAndUseGateKeyOption _option;
			private readonly string _message;

			public DetailsFrame Frame => DetailsFrame.Bottom;
			public bool IsSecondary { get; set; }

			public Details(CommanderMoveAndUseGateKeyOption option)
			{
				_option = option;
			}

			/// <summary>
			/// Draw order is heading, score and rank, then the interact action's own details or
			/// else its type name, then the consideration breakdown.
			/// </summary>
			public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
			{
				drawer.AddText("Move towards and teleport", FontType.H3, HorizontalAlignment.Center,
					VerticalAlignment.Bottom);

				drawer.AddEntry(null, "Score", _option.Score.ToString());
				drawer.AddEntry(null, "Rank", _option.Rank.ToString());

				if (_option.InteractAction is IAiOptionDebugDetails debugDetails)
				{
					debugDetails.DebugDetails.Draw(drawer, loc);
				}
				else
				{
					drawer.AddText(_option.InteractAction.GetType().Name, FontType.H5,
						HorizontalAlignment.Center, VerticalAlignment.Bottom);
				}

				NormalisedScoreAiDebugDetails.DrawConsiderations(_option, drawer, loc);
			}
		}
	}
}
