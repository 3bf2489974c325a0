/*
 * Moves a commander next to a map entity's interaction points and spends the team's army budget
 * upgrading the commander's troops there. Reinitialize stores the entity and hands its interaction
 * points to the base move-and-interact setup. It then builds an upgrade action from the upgradable
 * troops that fit the army budget, picked in list order. CanExecute needs the commander to be
 * adjacent already or to have a move that changes position, and it also needs the upgrade action
 * to be executable. Execute moves if needed, then merges and upgrades, hands the entity's troops
 * to the commander and merges again. Reinitialize must run before CanExecute, Execute, Name or
 * Position, since they all read _mapEntity or _upgradeAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderMoveAndUpgradeAtMapEntityOption : MoveAndInteractOption,
                                                            IReinitializable<ICommanderState,
                                                                             IMapEntity>, IAiOptionDebugDetails
    {
        [Inject]
        private IAiTerrain _aiTerrain;

        [Inject]
        private ICommandProcessor _commandProcessor;

        [Inject]
        private ICommonAdventureFacade _adventureFacade;

        [Inject]
        private IFactionLookup _factionLookup;

        [Inject]
        private ArmyRecruitmentDecisionInput _armyRecruitmentDecisionInput;

        private IMapEntity _mapEntity;
        /// <summary>
        /// Taken from the shared action pool in PopulateTroopsToUpgrade; Reset does not clear it,
        /// so it keeps the last action until the next Reinitialize replaces it.
        /// </summary>
        private AiUpgradeTroopsAction _upgradeAction;

        public override int InitialPoolCount => 8;

        public override bool CanExecute
        {
            get
            {
                // A reachable position equal to the commander's own position means the move goes
                // nowhere, so that case only passes when the commander is already adjacent.
                if (IsStandingNextTo ||
                    (MoveAction.CanExecute && MoveAction.ReachablePosition.Value != Commander.Position))
                {
                    return _upgradeAction.CanExecute;
                }

                return false;
            }
        }

        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity)
        {
            _mapEntity = mapEntity;
            var offsets = _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints;
            Reinitialize(commander, offsets, null);
            // PopulateTroopsToUpgrade reads Commander and _mapEntity, so it runs after both are
            // set above.
            PopulateTroopsToUpgrade();
        }

        private void PopulateTroopsToUpgrade()
        {
            var recruitmentPoolType = _mapEntity.GetRecruitmentPoolType();
            // The withdrawals in the loop below act on the result of Copy, which serves as a
            // running tally of what budget is left while troops are picked.
            var armyBudget = _adventureFacade.Teams.Get(Commander.TeamId).Ai.Budget.Get(AiBudget.BudgetArea.Army)
                                             .Copy();

            var troops = _armyRecruitmentDecisionInput.Get(Commander, _mapEntity).UpgradableTroops.ToList();
            var troopsToUpgrade = new List<ITroopState>();
            foreach (var troop in troops)
            {
                // Each troop is priced for the next upgrade step, its current upgrade type plus
                // one; for example, a troop at value 0 is priced at value 1 for this entity's
                // recruitment pool.
                var upgradeCost = _factionLookup.GetTotalUpgradeCost(
                    (TroopUpgradeType)(int)(troop.Reference.UpgradeType + 1),
                    troop,
                    recruitmentPoolType
                );

                // Picks greedily in list order, and a troop that does not fit is skipped without
                // stopping the loop; for example, a budget of 100 with costs 80, 50 and 20 picks
                // the first and third troops.
                if (armyBudget.CanAffordCost(upgradeCost))
                {
                    armyBudget.WithdrawCost(upgradeCost);
                    troopsToUpgrade.Add(troop);
                }
            }

            // An action is created even when no troop fits; whether it can then execute is left to
            // the action's own CanExecute.
            _upgradeAction = AiPool.Action.Take<AiUpgradeTroopsAction>();
            _upgradeAction.Reinitialize(_adventureFacade.Teams.Get(Commander.TeamId), _mapEntity, troopsToUpgrade);
        }

        public override Async Execute()
        {
            // Every request below is sent synchronously, so the returned Async is already
            // complete.
            var rtn = Async.MakePrecompleted();

            if (MoveAction.CanExecute)
            {
                // When the commander is already adjacent and the option is not movement-only, the
                // move is skipped and only the interaction below runs.
                if (MovementOnly || !IsStandingNextTo)
                {
                    BeforeMove();
                    MoveAction.Execute();
                    AfterMove();
                }
            }

            // Uses current adjacency or the base class estimate for after the move, so moving and
            // interacting can happen in the same call.
            if (IsStandingNextTo || EstimateIfWillStandNextToAfterMove)
            {
                BeforeInteract();

                // Both armies are merged before the upgrade, the entity's troops are merged and
                // moved onto the commander, and then both sides are merged once more after that
                // transfer.
                SendAutoMergeCommandRequest();
                if (_upgradeAction.CanExecute)
                {
                    _upgradeAction.Execute();
                }
                
                _commandProcessor.SendRequest(
                    new MassMergeAndMoveTroopsCommand.Request(
                        TroopParentType.MapEntity,
                        _mapEntity.Id,
                        TroopParentType.Commander,
                        Commander.Id
                    )
                );
                SendAutoMergeCommandRequest();


                AfterInteract();
            }

            return rtn;
        }

        protected override void AdditionalConsiderations()
        {
            // Gives a flat Sometimes score, so this option only wins when other options score
            // lower.
            Consider("Upgrade troops if possible and there is nothing else to do", (input) =>
            {
                var rtn = TakeCalculation();
                rtn.Score = (float)AiUtilityScore.Sometimes;
                return rtn;
            });
        }

        /// <summary>
        /// Sends two auto-merge requests, one for the commander's troops and one for the map
        /// entity's troops.
        /// </summary>
        private void SendAutoMergeCommandRequest()
        {
            _commandProcessor.SendRequest(
                new AutoMergeTroopsCommand.Request(Commander.Id, TroopParentType.Commander));
            _commandProcessor.SendRequest(
                new AutoMergeTroopsCommand.Request(_mapEntity.Id, TroopParentType.MapEntity));
        }

        /// <summary>
        /// Clearing _mapEntity means Name, Position and the region lookup all need a new
        /// Reinitialize before they are used again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _mapEntity = null;
        }

        protected override Regions.IRegion<Regions.AdventureRegionData> GetOptionRegion()
        {
            return _aiTerrain.GetRegion(_mapEntity, -1);
        }

        public override byte Icon => (byte)UiTexture.MapEntityIconTowerWatchtower;
        public override string Name => "Move " + PrettyDebug(Commander) + " towards " + PrettyDebug(_mapEntity) + " and upgrade";
        public IDetails DebugDetails => new Details(this);
        public override Vector2Int? Position => _mapEntity.Position;

        /// <summary>
        /// Draws the debug panel: a heading, then adjacency, score and rank, followed by the
        /// per-consideration breakdown.
        /// </summary>
        private class Details : IDetails
        {
            private readonly CommanderMoveAndUpgradeAtMapEntityOption _withMapEntityOption;
            public bool IsSecondary { get; set; }
            public DetailsFrame Frame => DetailsFrame.Resource;

            public Details(CommanderMoveAndUpgradeAtMapEntityOption withMapEntityOption)
            {
                _withMapEntityOption = withMapEntityOption;
            }

            public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
            {
                drawer.AddText(
                    "Move towards and upgrade",
                    SongsOfConquest.Client.UI.FontType.Medium,
                    HorizontalAlignment.Center,
                    VerticalAlignment.Middle,
                    SongsOfConquest.Client.UI.FontColor.White2);

                drawer.AddEntry(null, "Next to", _withMapEntityOption.IsStandingNextTo.ToString());
                drawer.AddEntry(null, "Score", _withMapEntityOption.Score.ToString());
                drawer.AddEntry(null, "Rank", _withMapEntityOption.Rank.ToString());
                NormalisedScoreAiDebugDetails.DrawConsiderations(_withMapEntityOption, drawer, loc);
            }
        }
    }
}
