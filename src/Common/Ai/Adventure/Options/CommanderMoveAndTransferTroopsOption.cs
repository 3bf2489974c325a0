/*
 * Scores moving a commander to another commander, or to the building storing it, so troops pass
 * between them. TransferMode sets the direction: Give sends troops from the acting commander to
 * the other, and Take reverses it. Reinitialize takes a pooled
 * BalanceTroopsToReceiverAdvantageAction, passes the target positions and that action to the base,
 * then sets the action's giver and receiver from TakeFrom and GiveTo. Considerations reject
 * transfers that would draw from a main commander, feed a mule, or pull from a commander picked
 * for defense or offense. They also reject transfers that find no new army or that conflict with
 * the giver's mule target on the blackboard. After interacting, a matching mule entry is removed,
 * and the receiver's region selection is dropped when it was chosen for recruiting elsewhere.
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
	public class CommanderMoveAndTransferTroopsOption : MoveAndInteractOption,
		IReinitializable<ICommanderState, ICommanderState, CommanderMoveAndTransferTroopsOption.TransferMode>,
		IAiOptionDebugDetails
	{
		/// <summary>
		/// Direction relative to the acting commander: Give means it is the giver, Take means it is
		/// the receiver.
		/// </summary>
		public enum TransferMode
		{
			Give,
			Take,
		}

		[Inject]
		private IAiTerrain _aiTerrain;

		[Inject]
		private ICommonAdventureFacade _adventureFacade;

		[Inject]
		private AdventureDecisionInput _decisionInput;

		private ICommanderState _commanderToActOn;
		private TransferMode _transferMode;
		/// <summary>
		/// Taken from the action pool on each Reinitialize and used as the interact action; its
		/// CanExecute also gates this option.
		/// </summary>
		private BalanceTroopsToReceiverAdvantageAction _balanceTroopsToReceiverAdvantageAction;

		public override int InitialPoolCount => 4;

		public override bool CanExecute => base.CanExecute && _balanceTroopsToReceiverAdvantageAction.CanExecute;

		/// <summary>
		/// Order matters: the base call sets Commander and MoveAction, and TakeFrom/GiveTo read
		/// Commander in Give mode, so the action's giver and receiver are set only after it.
		/// </summary>
		public void Reinitialize(ICommanderState commander, ICommanderState commanderToActOn, TransferMode transferMode)
		{
			_commanderToActOn = commanderToActOn;
			_transferMode = transferMode;
			_balanceTroopsToReceiverAdvantageAction =
				AiPool.Action.Take<BalanceTroopsToReceiverAdvantageAction>();
			Reinitialize(commander, GetCommanderPositions(_commanderToActOn),
				_balanceTroopsToReceiverAdvantageAction);
			_balanceTroopsToReceiverAdvantageAction.Reinitialize(TakeFrom(), GiveTo());

			// When the move estimate says the commander will end up adjacent, threat is not
			// weighed for this option.
			CareAboutThreat = !MoveAction.EstimateIfWillStandNextToAfterMove;
		}

		/// <summary>
		/// Give returns the acting commander and Take returns the other one; any value outside the
		/// enum throws ArgumentOutOfRangeException, as does GiveTo.
		/// </summary>
		private ICommanderState TakeFrom()
		{
			return _transferMode switch
			{
				TransferMode.Give => Commander,
				TransferMode.Take => _commanderToActOn,
				_ => throw new ArgumentOutOfRangeException(),
			};
		}

		private ICommanderState GiveTo()
		{
			return _transferMode switch
			{
				TransferMode.Give => _commanderToActOn,
				TransferMode.Take => Commander,
				_ => throw new ArgumentOutOfRangeException(),
			};
		}

		protected override void AfterInteract()
		{
			// Blackboard changes only happen when the giver was muling specifically for this
			// receiver.
			if (TryGetRelevantMuleObject(out var muleObject))
			{
				Blackboard.RemoveObject(muleObject);
				var givenReceiverData = _decisionInput.CommanderRegion.Get(GiveTo());

				// A receiver that selected a different region than its current one in order to
				// recruit has that selection removed.
				if (givenReceiverData.SelectedReason == SelectReason.Recruit &&
				    givenReceiverData.SelectedRegion.Id != givenReceiverData.CurrentRegion.Id)
				{
					Blackboard.TryRemoveSelectedRegion(GiveTo());
				}
			}
		}

		/// <summary>
		/// A commander stored in a building is reached through the building's interaction points;
		/// otherwise its own position is the single target.
		/// </summary>
		private Vector2Int[] GetCommanderPositions(ICommanderState commander)
		{
			if (commander.IsStoredInBuilding())
			{
				return _adventureFacade.MapEntities.Get(commander.StoredBuildingId)
					.GetComponent<IInteractableComponent>().CalculatedInteractionPoints;
			}

			return new[] { commander.Position };
		}

		private bool TryGetRelevantMuleObject(out MuleBlackboardObject muleObject)
		{
			return Blackboard.TryGetMuleTarget(TakeFrom(), out muleObject)
			       && muleObject.TargetCommanderId == GiveTo().Id;
		}

		public override void Reset()
		{
			base.Reset();
			_balanceTroopsToReceiverAdvantageAction = null;
			_commanderToActOn = null;
		}

		protected override void AdditionalConsiderations()
		{
			Consider("Selected reason for the giving commander", input =>
			{
				// Main commanders are never stripped of troops, and mules are never given troops,
				// whichever direction the mode sets.
				if (TakeFrom().Ai.Role.SelectedRole == AiRole.MainCommander)
				{
					return UtilityCalculation.ThrowAway;
				}
				if (GiveTo().Ai.Role.SelectedRole == AiRole.Mule)
				{
					return UtilityCalculation.ThrowAway;
				}

				SelectReason giverReason = input.CommanderRegion.Get(TakeFrom()).SelectedReason;

				// A giver whose region was selected to defend or attack keeps its troops.
				if (giverReason is SelectReason.Defend or SelectReason.Offense)
				{
					return UtilityCalculation.ThrowAway;
				}

				return UtilityCalculation.Indifferent;
			});

			Consider("Check army gain for recipient", input =>
			{
				// Both checks must pass: the recruitment input must report a new army for the
				// receiver drawn from the giver, and the giver must be allowed to give troops
				// away.
				if (input.ArmyRecruitment.Get(GiveTo(), TakeFrom()).FoundNewArmy && input.CanGiveTroopsAway(TakeFrom()))
				{
					return UtilityCalculation.Indifferent;
				}

				return UtilityCalculation.ThrowAway;
			});

			Consider("Check if this is the correct mule target", input =>
			{
				// If the giving commander doesn't mule, just check for fighting advantage.
				if (!Blackboard.TryGetMuleTarget(TakeFrom(), out MuleBlackboardObject muleObject))
				{
					return input.IsBetterAtFighting(TakeFrom(), GiveTo())
						? UtilityCalculation.Indifferent
						: UtilityCalculation.ThrowAway;
				}

				// The giver is muling, but for another commander, so this transfer would divert
				// it.
				if (muleObject.TargetCommanderId != GiveTo().Id)
				{
					return UtilityCalculation.ThrowAway;
				}

				return UtilityCalculation.Indifferent;
			});

			Consider("Base score and ignore pickups if close", input =>
			{
				var takeCalculation = TakeCalculation(AiRanking.Medium);
				takeCalculation.Score = (float)AiUtilityScore.Always;
				// Expected adjacency after the move lifts the multiplier to 1.5, raising this
				// option relative to others scored for the commander.
				if (MoveAction.EstimateIfWillStandNextToAfterMove)
				{
					takeCalculation.Multiplier = 1.5f;
				}

				return takeCalculation;
			});

			Consider("Is standing next to", _ =>
			{
				UtilityCalculation result = UtilityCalculation.Indifferent;
				// Already adjacent: same Always score, but the rank rises from medium to high.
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
			// Uses the other commander's own position even when it is stored in a building.
			return _aiTerrain.GetRegion(_commanderToActOn.Position, -1);
		}

		public override Vector2Int? Position => _commanderToActOn.Position;

		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
		public override byte Icon => AiDebuggerIcon.wielderArmyRecruit;

		public override string Name =>
			$"Move {PrettyDebug(Commander)} towards ({PrettyDebug(_commanderToActOn)}) and {_transferMode} troops";
	}
}
