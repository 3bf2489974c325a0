/*
 * Removes specific bacteria references from adventure state owners. Each Mapping identifies one
 * reference by its owner's state id and type name, and the reference's Id selects the entry to
 * remove. Request and Response copy their mappings into their own lists. The validator checks
 * every mapping, and the executor looks up each reference by Id on its owner and removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Bacterias
{
	public class RemoveAdventureBacteriaCommand : ICommandContainer
	{
		/// <summary>
		/// One removal target, made up of the owner's id, the owner's type name and the bacteria
		/// reference whose Id is matched.
		/// </summary>
		[Serializable]
		public class Mapping
		{
			public int StateId;

			public string StateTypeName;

			public BacteriaReference BacteriaReference;
		}

		public class Request : IDebuggableCommandRequest
		{
			public List<Mapping> Mappings = new List<Mapping>();

			public Request(int stateId, Type stateType, BacteriaReference bacteriaReference)
			{
				Mappings.Add(new Mapping
				{
					StateId = stateId,
					StateTypeName = stateType.AssemblyQualifiedName,
					BacteriaReference = bacteriaReference
				});
			}

			/// <summary>
			/// AddRange copies the entries, so later changes to the caller's list do not alter this
			/// request.
			/// </summary>
			public Request(List<Mapping> mappings)
			{
				Mappings.AddRange(mappings);
			}

			public string GetDebugInfo()
			{
				return GetDebugInfoFromMappings(Mappings);
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			/// <summary>
			/// Unlike an early-exit check, this evaluates every mapping. Any mapping that is not
			/// server-created and server-validated, has an Id of 0 or less, or has no owner makes
			/// the whole request fail.
			/// </summary>
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				if (request.Mappings == null || request.Mappings.Count == 0)
				{
					return Fail();
				}
				bool success = true;
				foreach (Mapping mapping in request.Mappings)
				{
					Type type = Type.GetType(mapping.StateTypeName);
					if (!info.isValidatingOnServer || !info.isServerCreatedRequest || mapping.BacteriaReference.Id <= 0 || _adventureFacade.Bacterias.GetOwner(mapping.StateId, type) == null)
					{
						success = false;
					}
				}
				return new ValidationResult(success);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				Add(new Response(request.Mappings));
			}
		}

		public class Response : IDebuggableCommandResponse
		{
			public List<Mapping> Mappings = new List<Mapping>();

			public Response(List<Mapping> mappings)
			{
				Mappings.AddRange(mappings);
			}

			public string GetDebugInfo()
			{
				return GetDebugInfoFromMappings(Mappings);
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				foreach (Mapping mapping in response.Mappings)
				{
					IBacteriaOwner owner = _adventureFacade.Bacterias.GetOwner(mapping.StateId, Type.GetType(mapping.StateTypeName));
					// Single requires exactly one reference with the matching Id on the owner. It
					// throws if there is none or there are duplicates, and that aborts the
					// remaining mappings.
					BacteriaReference item = owner.Bacterias.Single((BacteriaReference x) => x.Id == mapping.BacteriaReference.Id);
					owner.Bacterias.Remove(item);
				}
			}
		}

		/// <summary>
		/// Two mappings render as "([Id: 4. BacteriaType:A.], [Id: 4. BacteriaType:B.], )". The
		/// separator is kept even after the last item.
		/// </summary>
		private static string GetDebugInfoFromMappings(List<Mapping> mappings)
		{
			string text = "(";
			for (int i = 0; i < mappings.Count; i++)
			{
				Mapping mapping = mappings[i];
				text += $"[Id: {mapping.StateId}. BacteriaType:{mapping.BacteriaReference.BacteriaType}.], ";
			}
			return text + ")";
		}
	}
}
