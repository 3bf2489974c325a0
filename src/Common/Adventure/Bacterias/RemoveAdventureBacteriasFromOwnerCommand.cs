/*
 * Clears every bacteria from one owner by delegating to RemoveAdventureBacteriaCommand. It has no
 * response of its own. The builder lists each reference the owner holds as a Mapping and hands one
 * RemoveAdventureBacteriaCommand.Request to Add, so the removal goes through that command's
 * validation and executor.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Bacterias
{
	public class RemoveAdventureBacteriasFromOwnerCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int StateId;

			public string StateTypeName;

			public Request(int stateId, Type stateType)
			{
				StateId = stateId;
				StateTypeName = stateType.AssemblyQualifiedName;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			private ICommonAdventureFacade _facade;

			/// <summary>
			/// Passes only for a server-created request being validated on the server whose owner
			/// resolves. Any other combination fails.
			/// </summary>
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				bool success = false;
				Type typeFromHandle = Type.GetType(request.StateTypeName);
				if (info.isValidatingOnServer && info.isServerCreatedRequest && _facade.Bacterias.GetOwner(request.StateId, typeFromHandle) != null)
				{
					success = true;
				}
				return new ValidationResult(success);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			private ICommonAdventureFacade _facade;

			protected override void Build(Request request, int clientID)
			{
				Type type = Type.GetType(request.StateTypeName);
				IBacteriaOwner owner = _facade.Bacterias.GetOwner(request.StateId, type);
				// An owner with no bacteria produces nothing, so no empty removal request is
				// emitted. That empty request would fail the other command's validator anyway.
				if (owner.Bacterias.Count > 0)
				{
					List<RemoveAdventureBacteriaCommand.Mapping> list = new List<RemoveAdventureBacteriaCommand.Mapping>();
					// The owner's list is only read here, because the actual removal happens
					// later, when the other command executes.
					foreach (BacteriaReference bacteria in owner.Bacterias)
					{
						list.Add(new RemoveAdventureBacteriaCommand.Mapping
						{
							StateId = request.StateId,
							StateTypeName = type.AssemblyQualifiedName,
							BacteriaReference = bacteria
						});
					}
					Add(new RemoveAdventureBacteriaCommand.Request(list));
				}
			}
		}
	}
}
