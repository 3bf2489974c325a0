/*
 * Scores moving a commander to a map entity and trading away every artifact it owns that is not
 * equipped. Reinitialize passes the entity's interaction points and action to the base and
 * collects the unequipped artifacts. When the action is a
 * CommanderTradeArtifactsAtMapEntityAction, it reinitializes that action to sell the list and buy
 * nothing. CanExecute stays false while nothing is for sale. Considerations drop the option when
 * the entity is guarded from outside or unsafe, give a medium-rank base at the Always score, and
 * raise the rank to high once the commander stands next to it.
 */
using System.Collections.Generic;
using System.Linq;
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

// ReSharper disable VariableHidesOuterVariable

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public class CommanderMoveAndTradeAtArtifactMarketOption : MoveAndInteractOption,
		IReinitializable<ICommanderState, IMapEntity, IAiAction>, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		[Inject]
		private ICommonAdventureFacade _adventureFacade;

		private IMapEntity _mapEntity;

		/// <summary>
		/// Artifacts chosen for sale; null after Reset and empty when everything owned is equipped.
		/// </summary>
		private IEnumerable<IArtifactState> _toSell;

		public override int InitialPoolCount => 64;

		/// <summary>
		/// The null-conditional plus == true turns a null list (after Reset) into false, the same
		/// as an empty one.
		/// </summary>
		public override bool CanExecute => base.CanExecute && _toSell?.Any() == true;

		public override void Reset()
		{
			base.Reset();
			_mapEntity = null;
			_toSell = null;
		}

		/// <summary>
		/// GetNonEquippedArtifacts reads Commander, so it runs after the base Reinitialize call
		/// that receives actingCommander.
		/// </summary>
		public void Reinitialize(ICommanderState actingCommander, IMapEntity mapEntity, IAiAction action)
		{
			Reinitialize(actingCommander, mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints,
				action);
			_mapEntity = mapEntity;

			_toSell = GetNonEquippedArtifacts();
			if (action is CommanderTradeArtifactsAtMapEntityAction tradeAction)
			{
				// The empty sequence is the buy list, so the trade only sells; actions of any
				// other type are left as passed in.
				tradeAction.Reinitialize(actingCommander, _mapEntity, _toSell, Enumerable.Empty<IArtifactState>());
			}
		}

		/// <summary>
		/// Builds a new list from the owner's artifacts, keeping those with IsEquipped false. For
		/// example, 3 owned with 1 equipped yields 2; none owned yields an empty list.
		/// </summary>
		private IEnumerable<IArtifactState> GetNonEquippedArtifacts()
		{
			IArtifactState[] artifacts = _adventureFacade.Artifacts.GetForOwner(Commander.Id);
			List<IArtifactState> result = new();

			foreach (IArtifactState artifact in artifacts)
			{
				if (!artifact.IsEquipped)
				{
					result.Add(artifact);
				}
			}
			return result;
		}

		protected override void AdditionalConsiderations()
		{
			Consider("Is guarded (cannot interact directly)", input =>
			{
				var threat = input.MapEntityThreatLevel.Get(Commander, _mapEntity, true);

				// Only the outside threat is checked; a guard there means the entity cannot be
				// reached for direct interaction.
				if (threat.Outside.IsGuarded)
				{
					return UtilityCalculation.ThrowAway;
				}

				return UtilityCalculation.Indifferent;
			});

			Consider("Is safe", input =>
			{
				if (input.IsSafe(Commander, _mapEntity, true))
				{
					return UtilityCalculation.Indifferent;
				}

				return UtilityCalculation.ThrowAway;
			});

			Consider("Base score and rank", _ =>
			{
				// Every option that survives the filters starts from the same medium rank at the
				// Always score.
				var takeCalculation = TakeCalculation(AiRanking.Medium);
				takeCalculation.Score = (float)AiUtilityScore.Always;
				return takeCalculation;
			});

			Consider("Is standing next to", _ =>
			{
				UtilityCalculation result = UtilityCalculation.Indifferent;
				// Adjacency keeps the Always score but lifts the rank from medium to high, so a
				// trade that needs no further movement outranks one that does.
				if (IsStandingNextTo)
				{
					result = TakeCalculation(AiRanking.Medium);
					result.Score = (float)AiUtilityScore.Always;
					result.Rank = AiRanking.High;
				}
				return result;
			});
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			return _aiTerrain.GetRegion(_mapEntity);
		}

		public override byte Icon => AiDebuggerIcon.interact;

		public override string Name =>
			"Move " + PrettyDebug(Commander) + " towards " + PrettyDebug(_mapEntity) + " and trade artifacts";

		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

		public override Vector2Int? Position => _mapEntity.Position;
	}
}
