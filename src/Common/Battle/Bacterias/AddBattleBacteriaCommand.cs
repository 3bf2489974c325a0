/*
 * Attaches new bacteria to battle state owners, each owner named by an id and an
 * assembly-qualified type name. A Request holds one or more entries. The server-only validator
 * checks that every entry's owner exists. The response builder turns each entry into a
 * ResponseEntry carrying a freshly generated BacteriaReference, keeping the same index as its
 * request entry. The executor then looks each owner up again by StateId and the resolved type and
 * appends that reference to its Bacterias.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle.Bacterias
{
   public class AddBattleBacteriaCommand: ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public AddBacteriaCommandEntry[] Entries;
            
            /// <summary>
            /// Single-entry form that passes only the id, type, bacteria type and duration to the
            /// entry's own constructor.
            /// </summary>
            public Request(int stateId, Type stateType, BacteriaTypes bacteriaType, BacteriaDuration duration)
            {
                Entries = new[]
                {
                    new AddBacteriaCommandEntry(stateId, stateType, bacteriaType, duration)
                };
            }
            
            /// <summary>
            /// Single-entry form that fills every field itself; with no parent, ParentID becomes
            /// -1, while a parent whose Id is 12 gives 12.
            /// </summary>
            public Request(int stateId, Type stateType,  BacteriaTypes bacteriaType, BacteriaDuration duration, BacteriaCasterInformation casterInformation, BacteriaReference parent = null, SpellTargetType targetType = SpellTargetType.Empty)
            {
                Entries = new AddBacteriaCommandEntry[]
                {
                    new AddBacteriaCommandEntry
                    {
                        // The type is stored as its assembly-qualified name so the validator and
                        // executor can turn it back into a Type with Type.GetType.
                        StateId = stateId,
                        StateTypeName = stateType.AssemblyQualifiedName,
                        BacteriaType = bacteriaType,
                        Duration = duration,
                        CasterInformation = casterInformation,
                        ParentID = parent?.Id??-1,
                        TargetType = targetType
                    }
                };
            }

            public Request(AddBacteriaCommandEntry[] entries)
            {
                Entries = entries;
            }

            /// <summary>
            /// String.Join calls each entry's ToString and puts " - " between them.
            /// </summary>
            public string GetDebugInfo()
            {
                return String.Join<AddBacteriaCommandEntry>(" - ", Entries);
            }
        }

        public class RequestValidator: AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;


            /// <summary>
            /// Fails unless the request is validated on the server and was created by the server,
            /// so a client-created request always fails.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isValidatingOnServer || !info.isServerCreatedRequest)
                    return Fail();

                // An empty batch is rejected before any owner lookups.
                if (request.Entries.Length == 0)
                    return Fail();

                // Any is true as soon as one entry has a null Duration or an owner that GetOwner
                // cannot find, so one bad entry rejects the whole request and none are added;
                // entries for owners 3 and 9, with 9 missing, fail together.
                var entriesShouldPassChecks = request.Entries.Any(e =>
                    e.Duration == null || _battleFacade.Bacterias.GetOwner(e.StateId, Type.GetType(e.StateTypeName)) == null);
                
                if (entriesShouldPassChecks)
                    return Fail();
                


                return Succeed();
            }
        }

        public class ResponseBuilder: AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            private IServerBattleFacade _battleFacade;
            
            protected override void BuildResponse(Request request, int clientID)
            {
                // Each response slot mirrors the request entry at the same index, copying the
                // owner keys and building a BacteriaReference whose Id comes from
                // GenerateUniqueId, so every bacteria in the batch gets its own id here rather
                // than in the executor.
                var responseEntries = new ResponseEntry[request.Entries.Length];
                for (int i = 0; i < request.Entries.Length; i++)
                {
                    var entry = request.Entries[i];
                    responseEntries[i] = new ResponseEntry
                    {
                        StateId = entry.StateId,
                        StateTypeName = entry.StateTypeName,
                        BacteriaReference = new BacteriaReference(_battleFacade.GenerateUniqueId(), entry.BacteriaType,
                            entry.Duration, entry.CasterInformation, entry.ParentID, entry.TargetType)
                    };
                }
                
                // One Response carries the whole batch.
                AddBattleResponse(new Response(responseEntries), true,true);
            }
        }

        /// <summary>
        /// Holds the owner keys plus the fully built reference that the executor stores.
        /// </summary>
        [Serializable]
        public class ResponseEntry
        {
            public int StateId;
            public string StateTypeName;
            public BacteriaReference BacteriaReference;

            public override string ToString()
            {
                // An entry for owner 3 prints "StateId: 3. BacteriaType: " followed by the
                // bacteria type.
                return $"StateId: {StateId}. BacteriaType: {BacteriaReference.BacteriaType}";
            }
        }
        
        public class Response : IDebuggableCommandResponse
        {
            public ResponseEntry[] Entries;

            public Response(ResponseEntry[] entries)
            {
                Entries = entries;
            }

            public string GetDebugInfo()
            {
                return String.Join<ResponseEntry>(" - ", Entries);
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                for (int i = 0; i < response.Entries.Length; i++)
                {
                    var entry = response.Entries[i];
                    // The owner is resolved again at execution time from the same id and type name
                    // the validator checked, and the builder's reference is appended unchanged,
                    // keeping its generated Id.
                    var owner = _battleFacade.Bacterias.GetOwner(entry.StateId, Type.GetType(entry.StateTypeName));
                    owner.Bacterias.Add(entry.BacteriaReference);
                }
            }
        }
    }
}
