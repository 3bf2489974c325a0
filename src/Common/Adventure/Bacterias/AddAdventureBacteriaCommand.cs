/*
 * Adds bacteria references to adventure state objects through the command pipeline. A Request
 * carries one entry per bacteria, the RequestValidator checks the whole batch, the ResponseBuilder
 * turns each entry into a ResponseEntry with a freshly generated id, and the ResponseExecutor
 * attaches each reference to its owner. Owners are found by state id plus an assembly-qualified
 * type name, which is turned back into a Type with Type.GetType during both validation and
 * execution. Because ids are created in the builder and carried in the response, every executor
 * adds the same ids.
 */
using System;
using Fennelia.Networking;
using Newtonsoft.Json;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Bacterias
{
	public class AddAdventureBacteriaCommand : ICommandContainer
	{
		public class Request : IDebuggableCommandRequest
		{
			public AddBacteriaCommandEntry[] Entries;

			/// <summary>
			/// Builds a one-entry request. The type is stored as its assembly-qualified name so
			/// that it can be sent as a string. A null parent gives ParentID -1, while a parent
			/// whose Id is 7 gives 7.
			/// </summary>
			public Request(int stateId, Type stateType, BacteriaTypes bacteriaType, BacteriaDuration duration, BacteriaCasterInformation casterInformation = default, BacteriaReference parent = null)
			{
				Entries = new AddBacteriaCommandEntry[]
				{
					new AddBacteriaCommandEntry()
					{
						StateId = stateId,
						StateTypeName = stateType.AssemblyQualifiedName,
						BacteriaType = bacteriaType,
						Duration = duration,
						CasterInformation = casterInformation,
						ParentID = parent?.Id ?? -1
					}
				};
			}

			public Request(AddBacteriaCommandEntry[] entries)
			{
				Entries = entries;
			}

			public string GetDebugInfo()
			{
				return string.Join<AddBacteriaCommandEntry>(" - ", Entries);
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Only requests that the server both created and is validating pass, so any
				// request sent by a client is rejected here.
				if (!info.isValidatingOnServer || !info.isServerCreatedRequest)
				{
					return Fail();
				}
				if (request.Entries.Length == 0)
				{
					return Fail();
				}
				// One bad entry fails the whole batch, so entries are never added partially. An
				// entry is bad when its Duration is null or when no bacteria owner exists for its
				// id and type.
				if (Array.Exists(request.Entries, (AddBacteriaCommandEntry e) => e.Duration == null || _adventureFacade.Bacterias.GetOwner(e.StateId, Type.GetType(e.StateTypeName)) == null))
				{
					return Fail();
				}
				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			private IServerAdventureFacade _adventureFacade;

			protected override void Build(Request request, int clientID)
			{
				ResponseEntry[] array = new ResponseEntry[request.Entries.Length];
				for (int i = 0; i < request.Entries.Length; i++)
				{
					AddBacteriaCommandEntry addBacteriaCommandEntry = request.Entries[i];
					// GenerateUniqueId is called once per entry, so a batch of three entries uses
					// three distinct ids, even when they share an owner and a bacteria type.
					array[i] = new ResponseEntry
					{
						StateId = addBacteriaCommandEntry.StateId,
						StateTypeName = addBacteriaCommandEntry.StateTypeName,
						BacteriaReference = new BacteriaReference(_adventureFacade.GenerateUniqueId(), addBacteriaCommandEntry.BacteriaType, addBacteriaCommandEntry.Duration, addBacteriaCommandEntry.CasterInformation, addBacteriaCommandEntry.ParentID, addBacteriaCommandEntry.TargetType)
					};
				}
				Add(new Response(array));
			}
		}

		[Serializable]
		public class ResponseEntry
		{
			public int StateId;

			public string StateTypeName;

			public BacteriaReference BacteriaReference;

			public override string ToString()
			{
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
				return string.Join<ResponseEntry>(" - ", Entries);
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				for (int i = 0; i < response.Entries.Length; i++)
				{
					ResponseEntry responseEntry = response.Entries[i];
					// The owner is looked up again at execution time and used without a null
					// check, so it relies on the owner that passed validation still existing.
					_adventureFacade.Bacterias.GetOwner(responseEntry.StateId, Type.GetType(responseEntry.StateTypeName)).Bacterias.Add(responseEntry.BacteriaReference);
				}
			}
		}
	}
}
