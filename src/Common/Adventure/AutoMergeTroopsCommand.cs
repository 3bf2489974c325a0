/*
 * Merges partial stacks of identical troops under one commander or map entity into the stacks in
 * earlier formation slots. The validator rejects a parent that has no troops. It accepts server
 * requests, or clients that are allowed to make a turn. The builder only plans the merge: it walks
 * the troops in formation order and queues SplitTroopCommand requests that move units from later
 * stacks into earlier stacks with the same reference. The actual merging happens when those split
 * requests run.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Troop;
using Unity.Mathematics;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class AutoMergeTroopsCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int ParentId;
            public TroopParentType ParentType;

            public Request(int parentId, TroopParentType parentType)
            {
                ParentId = parentId;
                ParentType = parentType;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only commander and map entity parents are handled; any other parent type throws
                // instead of failing validation.
                switch (request.ParentType) {
                    case TroopParentType.Commander:
                        var troops = _facade.Troops.GetForCommander(request.ParentId);
                        if (!troops.Any())
                        {
                            return Fail();
                        }
                        break;
                    case TroopParentType.MapEntity:
                        var entityTroops = _facade.MapEntities.GetStoredTroops(request.ParentId);
                        if (entityTroops.Length == 0)
                        {
                            return Fail();
                        }
                        break;
                    default:
                        throw new System.NotImplementedException($"Missing implementation for {request.ParentType}");
                }

                // Reached only when the parent has at least one troop.
                return new ValidationResult(info.isServerCreatedRequest || _facade.Teams.IsClientAllowedToMakeTurn(clientID));
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;

            protected override void Build(Request request, int clientID)
            {
                // Ordering by formation index makes earlier slots the receivers, so units flow
                // toward the front of the formation.
                var troopsSortedByFormationIndex = GetTroops(request).ToArray();
                // Running sizes, updated as each split is queued.
                var sizes = troopsSortedByFormationIndex.Select(troop => troop.Stats.Size).ToArray();

                // Each troop from the second on is a source, compared with every earlier troop in
                // order, so the lowest matching slot fills first. Example with a max of 10 and
                // sizes 7, 6, 8 of one reference: troop 1 gives 3 to troop 0, leaving 10, 3, 8.
                // Troop 2 then finds troop 0 full and gives 7 to troop 1, leaving 10, 10, 1.
                for (int i = 1; i < troopsSortedByFormationIndex.Length; i++)
                {
                    var victim = troopsSortedByFormationIndex[i];

                    for (int j = 0; j < i; j++)
                    {
                        var thief = troopsSortedByFormationIndex[j];
                        // The cap is read from the receiving troop's stats, not the source's.
                        var maxTroopSize = thief.Stats.MaxTroopSize.GetValue();

                        if (victim.Reference == thief.Reference)
                        {
                            // Stack sizes are tracked locally, because the split requests are
                            // only queued. Example: with a max of 10, thief 7 and victim 6,
                            // numToSteal is min(6, 3) = 3.
                            var spaceInBucket = maxTroopSize - sizes[j];

                            // Skips receivers that are already full or over the cap, and sources
                            // that earlier moves have emptied, so no zero-sized split is queued.
                            if (spaceInBucket > 0 && sizes[i] > 0)
                            {
                                // One victim can be matched against several earlier thieves. Each
                                // gets its own split request, computed from the running sizes.
                                var numToSteal = math.min(sizes[i], spaceInBucket);
                                // The split names the source troop by id and the receiver by its
                                // formation index, and passes the parent along.
                                Add(new SplitTroopCommand.Request(victim.Id, numToSteal, thief.FormationIndex, request.ParentId, request.ParentType));
                                sizes[i] -= numToSteal;
                                sizes[j] += numToSteal;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Uses the same parent switch as the validator, with each list sorted by formation
            /// index and copied to an array.
            /// </summary>
            private ITroopState[] GetTroops(Request request)                
            {                    
                switch (request.ParentType)                    
                {                        
                    case TroopParentType.Commander:                            
                        return _facade.Troops.GetForCommander(request.ParentId)                                
                            .OrderBy(troop => troop.FormationIndex).ToArray();                        
                    case TroopParentType.MapEntity:                            
                        return _facade.MapEntities.GetStoredTroops(request.ParentId)                                
                            .OrderBy(troop => troop.FormationIndex).ToArray(); 
                    default:                            
                        throw new System.NotImplementedException($"Missing implementation for {request.ParentType}");                    
                }                
            }    
        }
    }
}
