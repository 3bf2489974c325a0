/*
 * Scores one AI commander's option to recruit in a given region and, before the option runs, files
 * or updates a recruitment request in the team's priority budget. Three considerations weigh the
 * commander's role or retreat state, the best affordable recruitment location in the region, and
 * whether the region is already selected for recruitment. The location consideration stores its
 * pick in _selectedRecruitmentLocation and HighValuePosition. BeforeExecute relies on scoring
 * having set both, and Reset clears the stored location.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

using Zenject;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderRecruitInRegionOption : CommanderRegionReasoningOption, IAiOptionDebugDetails
    {
        protected override SelectReason Reason => SelectReason.Recruit;

        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        
        [Inject]
        private PriorityBudget _budget;
        
        [Inject]
        private AdventureDecisionInput _decisionInput;

        /// <summary>
        /// Set only when recruiting at the chosen location is relevant and affordable; it is null
        /// before that and after Reset.
        /// </summary>
        private IMapEntity _selectedRecruitmentLocation = null;

        public override void BeforeExecute()
        {
            TryToElevateBudgetPriority();
        }

        protected override void AdditionalConsiderations()
        {
            // Retreat is checked before any role: a retreating commander with a selected region
            // gets Always, multiplier 1000 and rank 70. Roles other than main commander, warrior
            // and mule keep the values TakeCalculation returned.
            Consider("If fleeing, increase recruitment chance. Else lower it", input =>
            {
                var waysCalc = TakeCalculation(IMPORTANCE_NED);
                
                var data = input.CommanderRegion.Get(Commander);
                if (data.SelectedRegion != null && data.SelectedReason == SelectReason.Retreat)
                {
                    waysCalc.Score = AiUtilityScore.Always;
                    waysCalc.Multiplier = 1000;
                    waysCalc.Rank = 70;
                    // We're in retreat and close to selected region (with the best army) - lets recruit
                }
                else if (Commander.Ai.Role.SelectedRole == AiRole.MainCommander)
                {
                    // We are the main commander, we don't recruit often
                    waysCalc.Score = AiUtilityScore.AlmostNever;
                    waysCalc.Multiplier = 0.5f;
                }
                else if (Commander.Ai.Role.SelectedRole == AiRole.Warrior)
                {
                    // Warriors don't recruit often
                    waysCalc.Score = AiUtilityScore.Rarely;
                    waysCalc.Multiplier = 0.5f;
                }
                else if (Commander.Ai.Role.SelectedRole == AiRole.Mule)
                {
                    // Mules recruit often
                    waysCalc.Score = AiUtilityScore.Always;
                    waysCalc.Multiplier = 1.5f;
                }
                
                return waysCalc;
            });

            // A location named in the blackboard is used if it lies in this region, and it keeps
            // the Always score. Otherwise the region's best location is used, with its score
            // scaled between Rarely and Sometimes. With no location, or when recruitment there is
            // not relevant or not affordable now, the result is ThrowAway.
            Consider("Score for recruitment location suitability", input =>
            {
                var waysCalc = TakeCalculation(IMPORTANCE_NED);
                waysCalc.Score = AiUtilityScore.Always;
                
                IMapEntity recruitmentEntity = null;
                // Did we add a specific commander to the blackboard?
                if (input.Blackboard.TryGetRecruitmentData(Commander, out var recruitmentData))
                {
                    // Is it in this region?
                    var entity = input.AdventureFacade.MapEntities.Get(recruitmentData.MapEntityId);
                    if (input.Terrain.GetRegion(entity).Id == Region.Id)
                    {
                        waysCalc.Score = AiUtilityScore.Always;
                        recruitmentEntity = input.AdventureFacade.MapEntities.Get(recruitmentData.MapEntityId);
                    }
                }

                // Did not find specific commander in this region, search for best recruitment location
                if (recruitmentEntity == null)
                {
                    var entityScorePart = input.GetBestRecruitmentLocationInRegion(Region, Commander);
                    var entity = entityScorePart.recruitmentEntity;
                    var entityScore = entityScorePart.score;
                    if (entity != null)
                    {
                        recruitmentEntity = entity;
                        waysCalc.Score = entityScore.ScaleBetween(AiUtilityScore.Rarely, AiUtilityScore.Sometimes);
                    }
                }

                // Did not find either
                if (recruitmentEntity == null)
                    return UtilityCalculation.ThrowAway;
                
                // Do we have resources to recruit here right now?
                if (input.ArmyRecruitment.IsEntityRelevantAndCanAffordRecruitment(Commander, recruitmentEntity))
                {
                    // Only an affordable pick is stored, so BeforeExecute works with the last
                    // location that passed this check.
                    HighValuePosition = _adventureFacade.MapEntities.Get(recruitmentEntity.Id).Position;
                    _selectedRecruitmentLocation = recruitmentEntity;
                    return waysCalc;
                }

                return UtilityCalculation.ThrowAway;
            });
            
            // A region already selected for recruitment gets Always, rank 60 and multiplier 1000.
            // The reason is compared first, so SelectedRegion is only read when the reason is
            // Recruit.
            Consider("Selected region", input =>
            {
                var data = input.CommanderRegion.Get(Commander);

                var waysCalc = UtilityCalculation.Indifferent;
                if (data.SelectedReason == SelectReason.Recruit && data.SelectedRegion.Id == Region.Id)
                {
                    waysCalc = TakeCalculation(IMPORTANCE_NED);
                    waysCalc.Score = AiUtilityScore.Always;
                    waysCalc.Rank = 60;
                    waysCalc.Multiplier = 1000;
                }

                return waysCalc;
            });
        }

        /// <summary>
        /// Does nothing when the target is estimated to be more than two turns away. An existing
        /// budget entry with the same priority is kept as it is. Otherwise any earlier request is
        /// cleared and a new one is added. A free recruitment is added without cost or priority.
        /// </summary>
        private void TryToElevateBudgetPriority()
        {
            if(_decisionInput.Terrain.EstimateNumTurnsToReach(Commander, Region, HighValuePosition) > 2)
                return;

            var team = _adventureFacade.Teams.Get(Commander.TeamId);
            
            // We're here to recruit - add recruitment request for adventure budget
            var priority = _decisionInput.GetRecruitmentPriority(Commander, _selectedRecruitmentLocation);
            // Maybe we already requested recruitment?
            if (Blackboard.TryGetRecruitmentData(Commander, out var source))
            {
                if (source.HasBudgetEntry)
                {
                    // Yes. Maybe we want to update our priority?
                    if (_budget.TryGet(team, source.BudgetEntryId, out var entry))
                    {
                        if(entry.Priority == priority)
                            return;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Could not find corresponding budget entry when trying to upgrade army recruitment budget priority");
                    }
                }
                
                // Reached when the recorded request has no budget entry, the budget no longer
                // holds that entry, or its priority differs.
                _decisionInput.BudgetLifecycle.ClearRecruitment(source);
            }
            
            var recruitmentData = _decisionInput.ArmyRecruitment.Get(Commander, _selectedRecruitmentLocation);
            var cost = _decisionInput.ArmyRecruitment.GetCost(recruitmentData, _selectedRecruitmentLocation, team);
            if (cost.IsFree())
            {
                _decisionInput.BudgetLifecycle.AddRecruitment(Commander, _selectedRecruitmentLocation);
                return;
            }
            
            _decisionInput.BudgetLifecycle.AddRecruitment(Commander, _selectedRecruitmentLocation, cost, priority);
        }

        public override void Reset()
        {
            base.Reset();
            // Dropping the stored location keeps a later BeforeExecute from using a pick from an
            // earlier evaluation.
            _selectedRecruitmentLocation = null;
        }

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        public override string Name => "Going to recruit in region (" + PrettyDebug(Region) + ") (" + (MaybePosition?.ToString() ?? "No specific position") + ") with " +
                                       PrettyDebug(Commander) + ")";
    }
}
