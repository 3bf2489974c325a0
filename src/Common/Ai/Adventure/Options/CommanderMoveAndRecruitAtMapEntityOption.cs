/*
 * Moves a commander to a map entity that has a recruitment pool and then recruits, swaps,
 * dismisses, tops up and upgrades troops there. Reinitialize reads the suggestion that
 * _armyRecruitmentDecisionInput produces for this commander and entity, and turns each part of it
 * into a pooled action. The upgrade, top-up and purchase steps run in that order and share one
 * wallet object taken from the team's resources, so earlier steps are checked against the budget
 * first. Execute moves the commander if needed and runs the actions in a fixed order, then pulls
 * every troop from the entity onto the commander and merges stacks. Reset clears all per-use state
 * so the pooled option can be reinitialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using static UnityEngine.Mathf;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public class CommanderMoveAndRecruitAtMapEntityOption : MoveAndInteractOption,
		IReinitializable<ICommanderState, IMapEntity>, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		[Inject]
		private AdventureDecisionInput _decisionInput;
		[Inject]
		private ArmyRecruitmentDecisionInput _armyRecruitmentDecisionInput;

		[Inject]
		private ICommonAdventureFacade _adventureFacade;

		[Inject]
		private PriorityBudget _budget;


		private ITeamState _team;
		private IMapEntity _mapEntity;
		private AiSwapTroopsAction _swapAction;
		private AiDismissTroopsAction _dismissTroopsAction;
		private AiTransferTopUpTroopsAction _transferTopUpAction;
		private AiBuyTopUpTroopsAction _buyTopUpAction;
		private AiBuyTroopsAction _buyToEmptySlotAction;
		private AiUpgradeTroopsAction _upgradeAction;

		public override int InitialPoolCount => 8;

		/// <summary>
		/// Each Can flag is false while its action is null, which happens when the matching
		/// suggestion list was empty or Reinitialize returned early.
		/// </summary>
		private bool CanBuyToEmptySlot=> _buyToEmptySlotAction?.CanExecute ?? false;
		private bool CanSwap=> (_swapAction?.CanExecute ?? false) && _swapEnabled;
		private bool CanTopUpTransfer=> _transferTopUpAction?.CanExecute ?? false;
		private bool CanTopUpPurchase=> _buyTopUpAction?.CanExecute ?? false;
		private bool CanUpgrade=> _upgradeAction?.CanExecute ?? false;
		/// <summary>
		/// Dismissal is allowed only when the dismiss action can run and something can afterwards
		/// be bought into an empty slot or gained for free.
		/// </summary>
		private bool ShouldDismiss=> _dismissTroopsAction?.CanExecute == true && (CanBuyToEmptySlot || CanGetAnythingForFree);
		
		/// <summary>
		/// True when the suggestion holds any new troops or any purchased top-ups. Get is called
		/// once for each list.
		/// </summary>
		private bool IsSuggestedToBuyNew =>
			_armyRecruitmentDecisionInput.Get(Commander, _mapEntity).TroopsToBuy.Any() ||
			_armyRecruitmentDecisionInput.Get(Commander, _mapEntity).TroopsToTopUpThroughPurchase.Any();

		private bool CanGetAnythingForFree =>
			_armyRecruitmentDecisionInput.CanGetTroopsForFree(Commander, _mapEntity);

		/// <summary>
		/// True only when the commander is stored inside this very entity, not just in any
		/// building.
		/// </summary>
		private bool IsStashedInRecruitmentEntity => Commander.IsStoredInBuilding() && Commander.StoredBuildingId == _mapEntity.Id;
		public override bool ThrowAwayIfStoredInEntity => !IsStashedInRecruitmentEntity;

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so movement counts when the commander is already
		/// adjacent, or when the move can run to a position other than the current one. For
		/// example, a reachable position equal to Commander.Position with no adjacency fails. At
		/// least one recruitment path must also be available.
		/// </summary>
		public override bool CanExecute
			=> (IsStandingNextTo || MoveAction.CanExecute && MoveAction.ReachablePosition.Value != Commander.Position)
			   && (CanUpgrade || CanTopUpTransfer || CanTopUpPurchase || CanBuyToEmptySlot || CanGetAnythingForFree || CanSwap);

		private bool _swapEnabled = true;

		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity)
		{
			// _mapEntity is assigned before the base Reinitialize call. The entity must have an
			// IInteractableComponent to supply interaction points.
			_mapEntity = mapEntity;
			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints);

			_team = _adventureFacade.Teams.Get(commander.TeamId);

			var currentWallet = _team.Resources.Copy();
			// Without a recruitment pool, the method logs an error and leaves every action field
			// null, so none of the action-based Can flags can become true.
			if (!_adventureFacade.MapEntities.Get(_mapEntity.Id).TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPool))
			{
				UnityEngine.Debug.LogError($"Could not initialize {GetType().Name} since it did not contain a {nameof(IRecruitmentPoolComponent)}");
				return;
			}
			
			// Swapping spends no wallet. Upgrades then get the first claim on funds, then top-ups,
			// then new purchases.
			PopulateTroopsToSwap();
			PopulateTroopsToUpgrade(currentWallet, recruitmentPool);
			PopulateTroopsToTopUpThroughPurchase(currentWallet, recruitmentPool);
			PopulateTroopsToPurchase(currentWallet, recruitmentPool);

			// When a swap is possible and purchases are suggested but no suggested purchase,
			// top-up or upgrade can be afforded, the swap is kept only if the decision input
			// reports a valuable individual swap. Otherwise _swapEnabled stays true.
			if (CanSwap && IsSuggestedToBuyNew && !CanAffordSomethingFromSuggestion())
			{
				// Cannot afford anything else
				_swapEnabled = _decisionInput.ArmyRecruitment.HasValuableIndividualSwap(Commander, _mapEntity);
			}
		}

		private void PopulateTroopsToSwap()
		{
			var data = _armyRecruitmentDecisionInput.Get(Commander, _mapEntity);
			var troopInDataPerfectWant = data.TroopsToSwap.TroopToSwapOut;
			var troopToBuyInData = data.TroopsToSwap.TroopToSwapIn;
			var troopsToDismiss = data.TroopsToSwap.TroopsToDismiss;

			// With all three lists empty, no swap or dismiss action is taken from the pool. If any
			// list has entries, both actions are created, even when their own lists are empty.
			if (!troopToBuyInData.Any() && !troopInDataPerfectWant.Any() && !troopsToDismiss.Any())
			{
				return;
			}

			// A mismatch between the in and out counts is only logged. The swap action is still
			// built with both lists as given.
			if (troopToBuyInData.Count() != troopInDataPerfectWant.Count())
			{
				UnityEngine.Debug.LogWarning(
					$"Mismatch in amount of troops to swap. In {troopToBuyInData.Count()}, out: {troopInDataPerfectWant.Count()}");
			}

			_swapAction = AiPool.Action.Take<AiSwapTroopsAction>();
			_swapAction.Reinitialize(_mapEntity, Commander, troopToBuyInData, troopInDataPerfectWant);
			_dismissTroopsAction = AiPool.Action.Take<AiDismissTroopsAction>();
			_dismissTroopsAction.Reinitialize(_mapEntity, troopsToDismiss);
		}

		private void PopulateTroopsToTopUpThroughTransfer()
		{
			var troopsPerfectWant = _armyRecruitmentDecisionInput.Get(Commander, _mapEntity).TroopsToTopUpThroughTransfer;

			if (!troopsPerfectWant.Any())
			{
				return;
			}

			_transferTopUpAction = AiPool.Action.Take<AiTransferTopUpTroopsAction>();
			_transferTopUpAction.Reinitialize(troopsPerfectWant);
		}

		private void PopulateTroopsToUpgrade(ITeamResourcesState currentWallet,
			IRecruitmentPoolComponent recruitmentPool)
		{
			// For each upgradable troop, the cost is taken for the tier one above its current
			// UpgradeType. Only troops that pass the budget check are passed on. The action is
			// created even when none pass.
			var troopsPerfectWant = _armyRecruitmentDecisionInput.Get(Commander, _mapEntity).UpgradableTroops;

			if (!troopsPerfectWant.Any())
			{
				return;
			}

			var upgradablePossibleTroops = new List<ITroopState>();
			foreach (var troop in troopsPerfectWant)
			{
				var cost =
					_adventureFacade.Troops.GetTotalUpgradeCost(troop.Reference.UpgradeType + 1, troop,
						recruitmentPool,
						_team);

				if (_budget.CheckCanSpendAndThenUpdateWallet(_team, currentWallet, cost, RecruitmentPriority()))
				{
					upgradablePossibleTroops.Add(troop);
				}
			}

			_upgradeAction = AiPool.Action.Take<AiUpgradeTroopsAction>();

			_upgradeAction.Reinitialize(_team, _mapEntity, upgradablePossibleTroops);
		}

		private void PopulateTroopsToTopUpThroughPurchase(ITeamResourcesState currentWallet,
			IRecruitmentPoolComponent recruitmentPool)
		{
			var troopsPerfectWant =
				_armyRecruitmentDecisionInput.Get(Commander, _mapEntity).TroopsToTopUpThroughPurchase;

			if (!troopsPerfectWant.Any())
			{
				return;
			}

			var buyPossibleTroopsTopUp = new List<TroopReference>();
			foreach (var wantedTroop in troopsPerfectWant)
			{
				var amountAffordable =
					_armyRecruitmentDecisionInput.AffordableAmountForPurchase(wantedTroop, currentWallet, recruitmentPool,
						_team);
				var toBuy = Min(wantedTroop.Size, amountAffordable);

				if (toBuy == 0)
				{
					continue;
				}

				var cost = _adventureFacade.Troops.GetTotalPurchaseCost(wantedTroop, recruitmentPool, _team, toBuy);
				if (_budget.CheckCanSpendAndThenUpdateWallet(_team, currentWallet, cost, RecruitmentPriority()))
				{
					// A new TroopReference carries the clipped size, so the action buys the
					// affordable amount rather than the wanted one.
					buyPossibleTroopsTopUp.Add(new TroopReference(wantedTroop.FactionIndex, wantedTroop.UnitIndex, toBuy,
						wantedTroop.UpgradeType));
				}
			}

			_buyTopUpAction = AiPool.Action.Take<AiBuyTopUpTroopsAction>();
			_buyTopUpAction.Reinitialize(_mapEntity, Commander.Id, TroopParentType.Commander,
				buyPossibleTroopsTopUp);
		}

		private void PopulateTroopsToPurchase(ITeamResourcesState currentWallet, IRecruitmentPoolComponent recruitmentPool)
		{
			var troopsPerfectWant = _armyRecruitmentDecisionInput.Get(Commander, _mapEntity).TroopsToBuy;

			if (!troopsPerfectWant.Any())
			{
				return;
			}

			var buyPossibleTroops = new List<TroopReference>();
			// The whole wish list is priced and checked as one batch first. If that passes, every
			// troop is bought at its full wanted size.
			var totalCostAllTroopsUpgraded =
				_adventureFacade.Troops.GetTotalPurchaseCost(troopsPerfectWant.ToArray(), recruitmentPool, _team);
			if (_budget.CheckCanSpendAndThenUpdateWallet(_team, currentWallet, totalCostAllTroopsUpgraded, RecruitmentPriority()))
			{
				buyPossibleTroops = troopsPerfectWant.ToList();
			}
			else
			{
				// If the batch does not fit, each troop falls back to the same clip-and-check rule
				// as the top-ups.
				foreach (var wantedTroop in troopsPerfectWant)
				{
					var amountAffordable =
						_armyRecruitmentDecisionInput.AffordableAmountForPurchase(wantedTroop, currentWallet,
							recruitmentPool, _team);
					var toBuy = Min(wantedTroop.Size, amountAffordable);

					if (toBuy == 0)
					{
						continue;
					}

					var cost = _adventureFacade.Troops.GetTotalPurchaseCost(wantedTroop, recruitmentPool, _team, toBuy);
					if (_budget.CheckCanSpendAndThenUpdateWallet(_team, currentWallet, cost, RecruitmentPriority()))
					{
						buyPossibleTroops.Add(new TroopReference(wantedTroop.FactionIndex, wantedTroop.UnitIndex, toBuy,

							wantedTroop.UpgradeType));
					}
				}
			}

			_buyToEmptySlotAction = AiPool.Action.Take<AiBuyTroopsAction>();
			_buyToEmptySlotAction.Reinitialize(_mapEntity, Commander.Id, TroopParentType.Commander,
				buyPossibleTroops);
		}
		/// <summary>
		/// The priority is fetched again on every call and given to each budget check, so every
		/// check uses the current priority for this commander and entity.
		/// </summary>
		private uint RecruitmentPriority()
		{
			return _decisionInput.GetRecruitmentPriority(Commander, _mapEntity);
		}

		private bool CanAffordSomethingFromSuggestion()
		{
			return CanBuyNewFromSuggestedArmy() || CanBuyTopUpFromSuggestedArmy() || CanBuySuggestedUpgrade();
		}

		private bool CanBuySuggestedUpgrade()
		{
			return _armyRecruitmentDecisionInput
				       .Get(Commander, _mapEntity)
				       .UpgradableTroops.Any() &&
			       CanUpgrade;
		}

		private bool CanBuyTopUpFromSuggestedArmy()
		{
			return _armyRecruitmentDecisionInput
				       .Get(Commander, _mapEntity)
				       .TroopsToTopUpThroughPurchase.Any() &&
			       CanTopUpPurchase;
		}

		private bool CanBuyNewFromSuggestedArmy()
		{
			return _armyRecruitmentDecisionInput
				       .Get(Commander, _mapEntity)
				       .TroopsToBuy.Any() &&
			       CanBuyToEmptySlot;
		}

		/// <summary>
		/// The returned Async is created already completed. All moves and actions are started
		/// synchronously inside this method.
		/// </summary>
		public override Async Execute()
		{
			Async async = Async.MakePrecompleted();

			if (MoveAction.CanExecute)
			{
				// The move runs when movement alone is wanted or when the commander is not yet
				// adjacent.
				if (MovementOnly || !IsStandingNextTo)
				{
					BeforeMove();

					MoveAction.Execute();

					AfterMove();
				}
			}

			// Interaction also happens when the commander is stored in this entity or is only
			// estimated to be adjacent after the move.
			if (IsStashedInRecruitmentEntity || IsStandingNextTo || EstimateIfWillStandNextToAfterMove)
			{
				BeforeInteract();

				// ShouldDismiss is read again before each purchase step, because it depends on the
				// current CanBuyToEmptySlot and free-troop state.
				if (ShouldDismiss)
				{
					_dismissTroopsAction.Execute();
				}

				if (CanSwap)
				{
					_swapAction.Execute();
				}

				if (CanTopUpPurchase)
				{
					_buyTopUpAction.Execute();
				}

				if (ShouldDismiss)
				{
					_dismissTroopsAction.Execute();
				}

				if (CanBuyToEmptySlot)
				{
					_buyToEmptySlotAction.Execute();
				}

				if (ShouldDismiss)
				{
					_dismissTroopsAction.Execute();
				}

				if (CanUpgrade)
				{
					_upgradeAction.Execute();
				}

				// After the actions, every troop on the entity is moved to the commander, and then
				// stacks on both sides are merged.
				_adventureFacade.Commands.MassMoveTroops(TroopParentType.MapEntity, _mapEntity.Id, TroopParentType.Commander, Commander.Id);
				
				
				_adventureFacade.Commands.AutoMergeTroops(Commander.Id, TroopParentType.Commander);
				_adventureFacade.Commands.AutoMergeTroops(_mapEntity.Id, TroopParentType.MapEntity);

				AfterInteract();
			}
			
			return async;
		}

		protected override void AfterInteract()
		{
			// Any recruitment budget reserved for this commander on the blackboard is released
			// once the interaction ends.
			if (Blackboard.TryGetRecruitmentData(Commander, out var recruitmentData))
			{
				_decisionInput.BudgetLifecycle.ClearRecruitment(recruitmentData);
			}

			// Selected-region markers for this commander whose high-value position is this
			// entity's position are removed from the blackboard.
			Blackboard.GetObjects<SelectedRegionBlackboardObject>()
			          .Where(o => o.CommanderId == Commander.Id && o.HighValuePosition == _mapEntity.Position)
			          .ForEach(o => Blackboard.RemoveObject(o));

			base.AfterInteract();
		}

		protected override void AdditionalConsiderations()
		{
			// The option is thrown away unless the recruitment suggestion reports FoundNewArmy.
			Consider(
				"Sanity check if anything should be recruited",
				input => input.ArmyRecruitment.Get(Commander, _mapEntity).FoundNewArmy
					? UtilityCalculation.Indifferent
					: UtilityCalculation.ThrowAway);
			
			Consider(
				"Base score and rank",
				_ =>
				{
					var calc = TakeCalculation();
					calc.Score = (float) AiUtilityScore.Always;
					return calc;
				});

			Consider(
				"Is standing next to",
				_ =>
				{
					// Adjacency raises the rank to 70. Otherwise this consideration stays
					// indifferent.
					var calc = UtilityCalculation.Indifferent;
					if (IsStandingNextTo)
					{
						calc = TakeCalculation();
						calc.Score = (float) AiUtilityScore.Always;
						calc.Rank = 70;
					}

					return calc;
				});
		}

		public override void Reset()
		{
			base.Reset();
			// _swapEnabled goes back to true, because Reinitialize only ever turns it off.
			_swapEnabled = true;
			_swapAction = null;
			_dismissTroopsAction = null;
			_transferTopUpAction = null;
			_buyTopUpAction = null;
			_buyToEmptySlotAction = null;
			_upgradeAction = null;
			_mapEntity = null;
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			return _aiTerrain.GetRegion(_mapEntity);
		}

		public override byte Icon => (byte) AiOptionIcons.Collect;
		public override string Name => $"Move {PrettyDebug(Commander)} towards {PrettyDebug(_mapEntity)} and recruit";

		public IDetails DebugDetails => new Details(this);

		public override Vector2Int? Position => _mapEntity.Position;

		/// <summary>
		/// Debug panel showing adjacency, score, rank and the considerations for this option.
		/// </summary>
		private class Details : IDetails
		{
			private readonly CommanderMoveAndRecruitAtMapEntityOption _withMapEntityOption;

			public bool IsSecondary { get; set; }
			public DetailsFrame Frame => DetailsFrame.Double;

			public Details(CommanderMoveAndRecruitAtMapEntityOption withMapEntityOption)
			{
				_withMapEntityOption = withMapEntityOption;
			}

			public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
			{
				drawer.AddText(
					"Move towards and recruit");

				drawer.AddEntry(icon: null, label: "Next to",
					_withMapEntityOption.IsStandingNextTo.ToString(),
					forceHorizontalLayout: true);

				drawer.AddEntry(icon: null, label: "Score",
					_withMapEntityOption.Score.ToString(),
					forceHorizontalLayout: true);

				drawer.AddEntry(icon: null, label: "Rank",
					_withMapEntityOption.Rank.ToString(),
					forceHorizontalLayout: true);

				NormalisedScoreAiDebugDetails.DrawConsiderations(_withMapEntityOption, drawer, loc);
			}
		}
	}
}
