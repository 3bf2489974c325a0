/*
 * Removes specific bacteria from battle state owners. Each Entry names an owner by id and
 * assembly-qualified type name, together with the BacteriaReference to remove. The validator
 * accepts only server-created requests during an active battle in which every entry has a positive
 * reference Id and an owner that can be found. The builder forwards the entries unchanged. The
 * executor then removes the owner's bacteria whose Id matches.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Battle.Bacterias
{
    public class RemoveBattleBacteriaCommand: ICommandContainer
    {
        [Serializable]
        public class Entry
        {
            public int StateId;
            public string StateTypeName;
            public BacteriaReference BacteriaReference;

            /// <summary>
            /// Used by GetDebugInfo; an entry for owner 7 prints "7: " followed by the bacteria
            /// type.
            /// </summary>
            public override string ToString()
            {
                return $"{StateId}: {BacteriaReference.BacteriaType}";
            }
        }
        
        public class Request: IDebuggableCommandRequest
        {
            public Entry[] Entries;

            /// <summary>
            /// Stores the type by AssemblyQualifiedName for later Type.GetType lookups.
            /// </summary>
            public Request(int stateId, Type stateType, BacteriaReference bacteriaReference)
            {
                Entries = new[]
                {
                    new Entry
                    {
                        StateId = stateId,
                        StateTypeName = stateType.AssemblyQualifiedName,
                        BacteriaReference = bacteriaReference
                    }
                };
            }

            public Request(Entry[] entries)
            {
                Entries = entries;
            }

            public string GetDebugInfo()
            {
                return String.Join<Entry>(",", Entries);
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Runs only on the server, for server-created requests and only while
                // IsBattleActive; any failed condition rejects the request before its entries are
                // looked at.
                if (!info.isValidatingOnServer || !info.isServerCreatedRequest || !_battleFacade.IsBattleActive)
                    return Fail();

                if (request.Entries.Length == 0)
                    return Fail();


                // One entry with an Id of 0 or less, or with an owner that cannot be found, makes
                // Any true and rejects the whole batch; entries with Ids 4 and 0 fail together.
                bool entriesShouldPassChecks = request.Entries.Any(x =>
                    x.BacteriaReference.Id <= 0 || _battleFacade.Bacterias.GetOwner(x.StateId, Type.GetType(x.StateTypeName))==null);
                
                if (entriesShouldPassChecks)
                    return Fail();

                return Succeed();
            }
        }
        
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                // The entries go into the Response exactly as they arrived.
                AddBattleResponse(new Response(request.Entries), true, true);
            }
        }

        public class Response: IDebuggableCommandResponse
        {

            public Entry[] Entries;

            /// <summary>
            /// Unlike the Request constructor, this takes the type name already as a string.
            /// </summary>
            public Response(int stateId, BacteriaReference bacteriaReference, string stateTypeName)
            {
                Entries = new[]
                {
                    new Entry
                    {
                        StateId = stateId,
                        StateTypeName = stateTypeName,
                        BacteriaReference = bacteriaReference
                    }
                };
            }

            public Response(Entry[] entries)
            {
                Entries = entries;
            }

            public string GetDebugInfo()
            {
                return String.Join<Entry>(",", Entries);
            }
        }
        
        public class ResponseExecutor: AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var entries = response.Entries;
                for (var index = 0; index < entries.Length; index++)
                {
                    var entry = entries[index];
                    var owner = _battleFacade.Bacterias.GetOwner(entry.StateId, Type.GetType(entry.StateTypeName));
                    // Matching is by Id, so a different BacteriaReference object with the same Id
                    // is still found; no match skips the entry, and more than one match makes
                    // SingleOrDefault throw.
                    var found = owner.Bacterias.SingleOrDefault(x => x.Id == entry.BacteriaReference.Id);
                    if (found != null)
                    {
                        owner.Bacterias.Remove(found);
                    }
                }
            }
        }
    }
}
