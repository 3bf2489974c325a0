/*
 * Scores one map entity as the place where a commander should recruit, and when chosen records
 * that choice through the budget lifecycle. Reinitialize binds the commander and the entity, and
 * Reset, which Dispose also runs, clears them so a pooled instance carries no earlier pair. Three
 * considerations decide the result: one drops the option while a teammate is heading over as a
 * mule, one drops it while an existing recruitment entry still stands, and one gives the score
 * from the entity's recruitment value. Execute clears an entry that names a different entity and
 * then adds the new one.
 */
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Considerations;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderRecruitmentLocationOption : PoolableAdventureOption, IReinitializable<ICommanderState, IMapEntity>, IAiOptionDebugDetails
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private ArmyRecruitmentDecisionInput _armyRecruitmentDecisionInput;
        [Inject]
        private AdventureDecisionInput _decisionInput;
        /// <summary>
        /// Both are set together by Reinitialize. Every consideration, Execute and TeamId read
        /// them, so the instance must be reinitialized before it is scored or run.
        /// </summary>
        private ICommanderState _commander;
        private IMapEntity _mapEntity;

        public void Reinitialize(ICommanderState commander, IMapEntity entity)
        {
            _commander = commander;
            _mapEntity = entity;
        }

        public override void Reset()
        {
            _commander = null;
            _mapEntity = null;
        }

        public override void Dispose() => Reset();


        public override Async Execute()
        {
            // An existing entry goes to RemoveRecruitmentData, which clears it only when it names
            // a different entity. An entry for this same entity is left in place before the new
            // one is added.
            if (Blackboard.TryGetRecruitmentData(_commander, out var existingData))
                RemoveRecruitmentData(existingData);

            AddRecruitmentData();
            return Async.MakePrecompleted();
        }


        protected override void InitConsiderations()
        {
            // Checks the other commanders of the same team and skips this one. The option is
            // dropped as soon as any of them has a mule entry whose target is this commander.
            Consider("Don't select recruitment location if there is a mule coming your way", input =>
            {
                foreach (var commander in input.AdventureFacade.Commanders.GetForTeam(_commander.TeamId))
                {
                    if (_commander.Id == commander.Id)
                        continue;

                    if (!input.Blackboard.TryGetMuleTarget(commander, out var blackboardObject))
                        continue;

                    if (blackboardObject.TargetCommanderId == _commander.Id)
                        return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });

            Consider("Check if recruitment budget and location is already set", input =>
            {
                if (input.Blackboard.TryGetRecruitmentData(_commander, out var recruitment))
                {
                    var budgetLocation = input.AdventureFacade.MapEntities.Get(recruitment.MapEntityId);
                    // With an entry already recorded, the option is dropped unless that entry
                    // names a different entity that is no longer relevant for recruitment. For
                    // example, suppose the entry is at entity A and entity B is being scored: if A
                    // still counts as relevant, B is thrown away; if not, B may be scored. Scoring
                    // A itself is always thrown away.
                    if (_mapEntity.Id != budgetLocation.Id && !input.ArmyRecruitment.IsEntityRelevantForRecruitment(_commander, budgetLocation))
                        return UtilityCalculation.Indifferent;

                    return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });

            Consider("Base score", input =>
            {
                // Irrelevant entities are discarded. Relevant ones take the commander's
                // recruitment score at that entity, which is the only numeric score this option
                // produces.
                if (input.ArmyRecruitment.IsEntityRelevantForRecruitment(_commander, _mapEntity))
                {
                    var calculation = TakeCalculation();
                    calculation.Score = input.CommanderRecruitmentScoreAtEntity.Get(_commander, _mapEntity).RecruitmentScore;

                    return calculation;
                }

                return UtilityCalculation.ThrowAway;
            });
        }


        private void RemoveRecruitmentData(CommanderRecruitArmyBlackboardObject recruitment)
        {
            if (recruitment != null && recruitment.MapEntityId != _mapEntity.Id)
                _decisionInput.BudgetLifecycle.ClearRecruitment(recruitment);
        }


        private void AddRecruitmentData()
        {
            var armyRecruitmentData = _armyRecruitmentDecisionInput.Get(_commander, _mapEntity);

            // The commander's selected AI role picks the path: main commanders take the warrior
            // path, and every other role takes the non-warrior path.
            if (_commander.Ai.Role.SelectedRole == AiRole.MainCommander)
                AddRecruitmentDataForWarrior(armyRecruitmentData);
            else
                AddRecruitmentDataForNonWarrior(armyRecruitmentData);
        }


        private void AddRecruitmentDataForNonWarrior(ArmyRecruitmentDecisionInput.Data armyRecruitment)
        {
            _decisionInput.BudgetLifecycle.AddRecruitment(_commander, _mapEntity);
        }


        private void AddRecruitmentDataForWarrior(ArmyRecruitmentDecisionInput.Data armyRecruitment)
        {
            _decisionInput.BudgetLifecycle.AddRecruitment(_commander, _mapEntity);
        }


        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override string Name => $"Select a potential recruitment location and decide on a budget for {PrettyDebug(_commander)}";

        public override int TeamId => _commander.TeamId;
    }
}
