using SongsOfConquest.Common.Ai.Adventure.Considerations;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    /// <summary>
    /// Sends a commander to another commander's region to hand over troops, as long as a mule
    /// target is set on the blackboard.
    /// </summary>
    public class CommanderMuleToRegionOption : CommanderRegionReasoningOption, IAiOptionDebugDetails
    {
        protected override SelectReason Reason => SelectReason.Mule;

        protected override void AdditionalConsiderations()
        {
            Consider("Make sure selected target commander region is selected",
                input =>
                {
                    // We need to be in the region of our target
                    var calculation = UtilityCalculation.ThrowAway;
                    // With no mule target on the blackboard, the option is thrown away.
                    if (Blackboard.TryGetMuleTarget(Commander, out var target))
                    {
                        var targetCommander = input.AdventureFacade.Commanders.Get(target.TargetCommanderId);
                        if (!targetCommander.IsAlive)
                        {
                            // We'll remove the blackboard object at some other point
                            return UtilityCalculation.ThrowAway;
                        }

                        // The option must match the region the target is in now; if the target has
                        // moved, this copy drops out and another region takes over.
                        if (Region.Id != input.Terrain.GetRegion(targetCommander).Id)
                        {
                            // We might have set a new selected region in the mean time
                            // Best to let raw filters remove this soon, so ignore this action for now
                            return UtilityCalculation.ThrowAway;
                        }
                        
                        // The target is removed from the blackboard when the target commander no
                        // longer needs a new army or this commander cannot give troops away, so
                        // the mule role ends.
                        if (!input.ArmyRecruitment.Get(targetCommander, Commander).FoundNewArmy || !input.CanGiveTroopsAway(Commander))
                        {
                            // Stop being a mule
                            Blackboard.RemoveObject(target);
                            return UtilityCalculation.ThrowAway;
                        }
                        
                        // We're in our target's region!
                        calculation = TakeCalculation();
                        calculation.Score = AiUtilityScore.Always;
                        // Rank 50 is set together with an Always score, so once the commander is
                        // in the target's region this handover ranks first.
                        calculation.Rank = 50;

                        // The target's current position is the destination, so the mule follows
                        // the target as it moves.
                        HighValuePosition = targetCommander.Position;
                    }

                    return calculation;
                });
        }

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override string Name =>
            $"Act as mule to region {PrettyDebug(Region)} ({MaybePosition?.ToString() ?? "No specific position"}) with {PrettyDebug(Commander)})";
    }
}
