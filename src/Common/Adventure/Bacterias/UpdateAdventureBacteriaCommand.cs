/*
 * Overwrites selected fields of a bacteria reference that already exists on an adventure state
 * owner. The request carries the owner's id and type name plus a reference holding the new values.
 * The builder copies these into a response, and the executor finds the stored reference by Id and
 * copies the type, the duration values and the scaling level onto it.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Bacterias
{
	public class UpdateAdventureBacteriaCommand : ICommandContainer
	{
		public class Request : IDebuggableCommandRequest
		{
			public int StateId;

			public BacteriaReference BacteriaReference;

			public string StateTypeName;

			public Request(int stateId, BacteriaReference bacteriaReference, Type stateType)
			{
				StateId = stateId;
				BacteriaReference = bacteriaReference;
				StateTypeName = stateType.AssemblyQualifiedName;
			}

			public string GetDebugInfo()
			{
				return $"StateId: {StateId}. BacteriaType: {BacteriaReference.BacteriaType}. DurationType: {BacteriaReference.Duration.Type}. Duration: {BacteriaReference.Duration.Duration}.";
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			/// <summary>
			/// The bacteria reference must have a positive Id and its owner must resolve, and the
			/// request must be server-created and server-validated. Whether the owner actually
			/// holds that Id is checked only when Single runs in the executor.
			/// </summary>
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				bool success = false;
				Type typeFromHandle = Type.GetType(request.StateTypeName);
				if (info.isValidatingOnServer && info.isServerCreatedRequest && request.BacteriaReference.Id > 0 && _adventureFacade.Bacterias.GetOwner(request.StateId, typeFromHandle) != null)
				{
					success = true;
				}
				return new ValidationResult(success);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				Add(new Response(request.StateId, request.BacteriaReference, request.StateTypeName));
			}
		}

		public class Response : IDebuggableCommandResponse
		{
			public int StateId;

			public BacteriaReference BacteriaReference;

			public string StateTypeName;

			public Response(int stateId, BacteriaReference bacteriaReference, string stateTypeName)
			{
				StateId = stateId;
				BacteriaReference = bacteriaReference;
				StateTypeName = stateTypeName;
			}

			public string GetDebugInfo()
			{
				return $"StateId: {StateId}. BacteriaType: {BacteriaReference.BacteriaType}. DurationType: {BacteriaReference.Duration.Type}. Duration: {BacteriaReference.Duration.Duration}.";
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// Single throws if the owner holds zero references with this Id, or more than one.
				BacteriaReference bacteriaReference = _adventureFacade.Bacterias.GetOwner(response.StateId, Type.GetType(response.StateTypeName)).Bacterias.Single((BacteriaReference x) => x.Id == response.BacteriaReference.Id);
				// The stored reference is edited in place rather than replaced, so every holder of
				// that same object sees the new values. Fields that are not copied here, such as
				// the caster information and the parent id, keep their current values.
				bacteriaReference.BacteriaType = response.BacteriaReference.BacteriaType;
				// The existing Duration object is kept and only its Duration and Type fields are
				// overwritten.
				bacteriaReference.Duration.Duration = response.BacteriaReference.Duration.Duration;
				bacteriaReference.Duration.Type = response.BacteriaReference.Duration.Type;
				bacteriaReference.ScalingLevel = response.BacteriaReference.ScalingLevel;
			}
		}
	}
}
