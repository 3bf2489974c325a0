/*
 * Carries a change to one bacteria on a battle state from a server-side request through to every
 * executor that applies it. The request holds the state id, a bacteria reference and the owning
 * state's type as an assembly-qualified name. The validator turns that name back into a Type,
 * finds the owner and checks that it holds a bacteria with the same id. The response builder
 * passes those three values on unchanged. The executor then finds the matching bacteria on its own
 * owner and copies the type and duration over.
 */
using SongsOfConquest.Common.Bacterias;
using Fennelia.Networking;
using System;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle.Bacterias
{
    /// <summary>
    /// Sends a bacteria update request to the server, which then goes out to the clients as an update.
    /// </summary>
    public class UpdateBattleBacteriaCommand : ICommandContainer
    {
        //----------------- REQUEST ---------------//
        public class Request : ICommandRequest
        {
            public int StateId;
            public BacteriaReference BacteriaReference;
            public string StateTypeName;

            public Request(int stateId, BacteriaReference bacteriaReference, Type stateType)
            {
                StateId = stateId;
                BacteriaReference = bacteriaReference;
                // The state type travels as its assembly-qualified name, and both the validator
                // and the executor turn it back into a Type with Type.GetType.
                StateTypeName = stateType.AssemblyQualifiedName;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                bool valid = false;
                
                Type stateType   = Type.GetType(request.StateTypeName);
                var  owner       = _battleFacade.Bacterias.GetOwner(request.StateId, stateType);
                bool ownerExists = owner != null;
                // When no owner is found, the null-conditional and ?? make contains false, so a
                // missing owner never counts as holding the bacteria.
                bool contains    = owner?.Bacterias.Any(b => b.Id == request.BacteriaReference.Id) ?? false;

                // Only requests that the server created and is itself validating can pass, and
                // only with a positive bacteria id that the found owner holds; a request from a
                // client always fails.
                if ((info.isValidatingOnServer && info.isServerCreatedRequest && request.BacteriaReference.Id > 0) && ownerExists && contains)
                {
                    valid = true;
                    
                }
                else if (ownerExists && !contains)
                {
                    Debug.LogWarning($"{nameof(UpdateBattleBacteriaCommand)} was tasked to update bacteria {request.BacteriaReference} that is non-existent on owner");
                }
                

                return new ValidationResult(valid);
            }
        }


        //----------------- RESPONSE BUILDER -----------------//
        
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                // The response repeats the request's values, and the type name stays a string.
                AddBattleResponse(
                    new Response(
                        request.StateId, 
                        request.BacteriaReference,
                            request.StateTypeName));
            }
        }

        //----------------- RESPONSE -----------------//
        public class Response : ICommandResponse
        {
            public int                StateId;
            public BacteriaReference  BacteriaReference;
            public string             StateTypeName;

            public Response(int stateId, BacteriaReference bacteriaReference, string stateTypeName)
            {
                StateId           = stateId;
                BacteriaReference = bacteriaReference;
                StateTypeName     = stateTypeName;
            }
        }

        //----------------- RESPONSE EXECUTOR -----------------//
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] ICommonBattleFacade _battleFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                Type stateType = Type.GetType(response.StateTypeName);
                
                // Single throws unless exactly one bacteria on the owner has this id, while
                // validation checked only that at least one did.
                BacteriaReference bacteria = _battleFacade.Bacterias.GetOwner(response.StateId, stateType).Bacterias.Single(x => x.Id == response.BacteriaReference.Id);
                    
                // Only the bacteria type and the two duration fields are copied onto the existing
                // reference; its id and any other fields keep their values.
                bacteria.BacteriaType    = response.BacteriaReference.BacteriaType;
                bacteria.Duration.Duration       = response.BacteriaReference.Duration.Duration;
                bacteria.Duration.Type           = response.BacteriaReference.Duration.Type;
                    
            }
        }
    }
}
