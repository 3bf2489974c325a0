/*
 * Grows every troop of a hostile commander by a percentage of its size, up to 1.5 times its max
 * troop size. It runs only for server-created requests with a non-zero percentage and an existing
 * commander. All growth goes out as one batched size increase. When no troop can grow and the
 * commander has fewer than 9 troops, a random troop is split in half and the same growth request
 * is queued again for the new troop layout.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;

using UnityEngine;
using System.Collections.Generic;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class HostileGrowthCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public float IncreasePercent;
            public Request(int commanderId, float increasePercent)
            {
                CommanderId = commanderId;
                IncreasePercent = increasePercent;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (info.isServerCreatedRequest == false)
                {
                    return new ValidationResult(false);
                }

                if (request.IncreasePercent == 0)
                {
                    return new ValidationResult(false);
                }

                if (_adventureFacade.Commanders.Get(request.CommanderId) == null)
                {
                    return new ValidationResult(false);
                }

                return new ValidationResult(true);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                Grow(request.CommanderId, request.IncreasePercent);
            }

            private void Grow(int commanderId, float increasePercent)
            {
                // The troop list is copied into an array once, so the counts and the random index
                // below all use the same snapshot.
                ITroopState[] troopStates = _adventureFacade.Troops.GetForCommander(commanderId).ToArray();

                List<int> growthIds = new List<int>();
                List<int> growthSizes = new List<int>();

                int cantGrow = 0;
                // True on odd rounds. On those rounds small troops that would grow by only one
                // unit are held back.
                bool growOnNextRound = _adventureFacade.Teams.CurrentRound % 2 != 0;

                foreach (ITroopState troopState in troopStates)
                {
                    // Growth is the size times the percentage, rounded up and then raised to at
                    // least 1. For example, size 7 at 0.1 gives 0.7, which becomes 1.
                    int growth = Mathf.CeilToInt(troopState.Stats.Size * increasePercent);
                    int maxSize = troopState.Stats.MaxTroopSize.GetValue();
                    growth = Mathf.Max(1, growth);

                    // A troop with a max size under 10 that would gain exactly 1 is skipped on odd
                    // rounds and counted in cantGrow. Such troops grow every other round.
                    if (growth == 1 && maxSize < 10 && growOnNextRound)
                    {
                        cantGrow++;
                        continue;
                    }

                    // A troop may grow up to 1.5 times its max size. With max 20 the cap is 30, so
                    // size 25 growing by 3 is accepted in full.
                    if (troopState.Stats.Size + growth <= maxSize * 1.5f)
                    {
                        growthIds.Add(troopState.Id);
                        growthSizes.Add(growth);
                    }
                    else
                    {
                        // Otherwise growth is cut to the room left under the cap. With max 20 and
                        // size 28 the growth becomes 2. A troop already at 30 or above gets
                        // nothing.
                        if (maxSize * 1.5f - troopState.Stats.Size > 0)
                        {
                            // The rounding up applies to fractional caps. With max 15 the cap is
                            // 22.5, so size 21 gets a growth of 2.
                            growth = (int)System.Math.Ceiling(maxSize * 1.5f - troopState.Stats.Size);
                            growthIds.Add(troopState.Id);
                            growthSizes.Add(growth);
                        }
                    }
                }

                if (growthIds.Count > 0)
                {
                    // The ids and sizes are index-aligned, giving one increase request for all
                    // growing troops.
                    Add(new IncreaseTroopSizeCommand.Request(growthIds.ToArray(), growthSizes.ToArray()));
                }
                else
                {
                    // A split happens only when nothing grew and the commander has fewer than 9
                    // troops.
                    if (troopStates.Length < 9)
                    {
                        // If every troop was held back by the odd-round rule, nothing happens this
                        // round. In any other no-growth case a split is attempted.
                        if (cantGrow != troopStates.Length || growOnNextRound == false)
                        {
                            //pick random troop to split into 2 troops
                            int index = Random.Range(0, troopStates.Length);
                            // Random.Range with int bounds excludes the upper bound, so the index
                            // is always inside the array.
                            ITroopState troopState = troopStates[index];

                            // The split takes half the size with integer division, so size 7
                            // splits off 3. The current troop count and the troop's parent are
                            // passed along.
                            Add(new SplitTroopCommand.Request(troopState.Id, troopState.Stats.Size / 2, troopStates.Length, 
                                troopState.ParentId, troopState.ParentType));

                            // Growth is requested again for the same commander and percentage so
                            // that it is retried after the split.
                            Add(new HostileGrowthCommand.Request(commanderId, increasePercent));
                        }
                        
                    }
                }
            }
        }
    }
}
