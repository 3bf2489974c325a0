/*
 * Decides whether a commander in the mule role should carry troops to a given teammate, and
 * records that pairing on the blackboard as a mule entry. Reinitialize binds the giving and the
 * target commanders, and Reset and Dispose clear them. The considerations filter by role, skip a
 * pairing already recorded, score the giver's troops with ArmyNeedCalculator, favour main
 * commanders as targets and require a route free of danger. Execute replaces an entry aimed at
 * another target and leaves a matching one alone.
 */
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Adventure.Considerations;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine.AddressableAssets;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderSelectMuleTargetOption : PoolableAdventureOption, IReinitializable<ICommanderState, ICommanderState>, IAiOptionDebugDetails
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private AdventureDecisionInput _decisionInput;

        private ICommanderState _givingCommander;
        private ICommanderState _targetCommander;


        public void Reinitialize(ICommanderState commander, ICommanderState targetCommander)
        {
            _givingCommander = commander;
            _targetCommander = targetCommander;
        }


        public override void Reset()
        {
            _givingCommander = null;
            _targetCommander = null;
        }


        public override void Dispose() => Reset();


        public override Async Execute()
        {
            var addMuleTarget = true;

            // An entry aimed at another target is removed and then replaced. One already aimed at
            // this target is kept, so no duplicate entry is added.
            if (Blackboard.TryGetMuleTarget(_givingCommander, out var muleTarget))
            {
                if (muleTarget.TargetCommanderId != _targetCommander.Id)
                {
                    Blackboard.RemoveObject(muleTarget);
                    // set mule target if our target id does not match
                    addMuleTarget = true;
                }
                else if (muleTarget.TargetCommanderId == _targetCommander.Id)
                {
                    // do nothing, nothing has changed
                    addMuleTarget = false;
                }
            }

            if (addMuleTarget)
                Blackboard.AddObject(new MuleBlackboardObject(_givingCommander.Id, _targetCommander.Id));

            return Async.MakePrecompleted();
        }


        protected override void InitConsiderations()
        {
            Consider("Only mules can mule", _ => _givingCommander.Ai.Role.SelectedRole == AiRole.Mule ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway);

            Consider("Mules cannot be mule targets", _ =>
            {
                return _targetCommander.Ai.Role.SelectedRole == AiRole.Mule
                    ? UtilityCalculation.ThrowAway
                    : UtilityCalculation.Indifferent;
            });

            Consider("Throw away if mule with this target already exists", input =>
            {
                // Scoring here can also change the blackboard. An existing entry for this exact
                // pair is removed once the target no longer gains a new army from the giver, or
                // once the giver can no longer give troops away. Either way this pairing is thrown
                // away, so it can be picked again only after the entry is gone.
                if (!Blackboard.TryGetMuleTarget(_givingCommander, out var muleTarget))
                    return UtilityCalculation.Indifferent;

                if (muleTarget.TargetCommanderId == _targetCommander.Id)
                {
                    var armyGainData = input.ArmyRecruitment.Get(_targetCommander, _givingCommander);
                    if (!armyGainData.FoundNewArmy || !input.CanGiveTroopsAway(_givingCommander))
                        Blackboard.RemoveObject(muleTarget);

                    return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });

            Consider("Calculate army gain score", input =>
            {
                var armyGainData = input.ArmyRecruitment.Get(_targetCommander, _givingCommander);
                // The same gain check gates the score. The giver's own troops are converted into
                // potential army members, and the calculator's need score becomes this
                // consideration's score.
                if (!armyGainData.FoundNewArmy || !input.CanGiveTroopsAway(_givingCommander))
                    return UtilityCalculation.ThrowAway;

                var calculator = AiPool.Calculator.Take<ArmyNeedCalculator>();
                calculator.Reinitialize(_givingCommander, _decisionInput.ArmyRecruitment.ConvertToPotentialArmyMembers(_adventureFacade.Troops.GetForCommander(_givingCommander.Id), _givingCommander));
                calculator.Calculate();

                var calculation = TakeCalculation();
                calculation.Score = (float)calculator.NeedScore;

                return calculation;
            });

            Consider("Bump score based on target commander role", _ =>
            {
                var calculation = TakeCalculation();
                calculation.Score = (float)AiUtilityScore.Always;

                // Every pairing that reaches this consideration gets Always, and targets in the
                // main commander role get an extra 1.25 multiplier.
                if (_targetCommander.Ai.Role.SelectedRole == AiRole.MainCommander)
                    calculation.Multiplier = 1.25f;

                return calculation;
            });

            ConsiderAsync("Check safe travelling", SafeTravellingWithRegardsToHostiles);
        }


        private IEnumerator SafeTravellingWithRegardsToHostiles(AdventureDecisionInput input, System.Action<UtilityCalculation> callback)
        {
            var calculation = UtilityCalculation.ThrowAway;

            var source = input.Terrain.GetRegion(_givingCommander);
            var target = input.Terrain.GetRegion(_targetCommander);
            // Commanders in the same region pass without a path check. Otherwise the route from
            // the nearest safe region path toward the first tile of the target region must not be
            // dangerous, or the pairing is thrown away.
            if (source.Id == target.Id)
            {
                calculation = UtilityCalculation.Indifferent;
            }
            else
            {
                var safePath = input.NearestSafeRegionPath.Get(_givingCommander, source, target, target.Tiles.First()).Path;
                if (!input.Terrain.IsPathDangerous(_givingCommander, safePath))
                    calculation = UtilityCalculation.Indifferent;
            }

            // The result is reported through the callback before the single yield, so the caller
            // has it after one step.
            callback.Invoke(calculation);
            yield return null;
        }


        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override string Name => $"Decide if {PrettyDebug(_givingCommander)} should act as mule for {PrettyDebug(_targetCommander)}";

        public override int TeamId => _givingCommander.TeamId;
    }
}
