/*
 * Moves a battle troop's essences into a commander's wallet, normally only once per troop. The
 * validator accepts only server-created requests for an existing troop that has not given essence
 * yet, unless the request is marked extraordinary. The builder resolves who receives the essence
 * and adds one wallet request per essence. It then emits a Response, and the executor sets the
 * troop's HasGivenEssence flag when that Response runs, not while building.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
	public class TroopGenerateEssenceCommand : ICommandContainer
	{
		public class Request : IDebuggableCommandRequest
		{
			public int BattleTroopId;
			public int ReceivingCommanderId;
			public bool IsExtraordinary;

			/// <summary>
			/// A receivingCommanderId of -1 means "the troop's own commander"; ResponseBuilder
			/// turns it into a real id.
			/// </summary>
			public Request(int battleTroopId, int receivingCommanderId = -1, bool isExtraordinary = false)
			{
				BattleTroopId = battleTroopId;
				ReceivingCommanderId = receivingCommanderId;
				IsExtraordinary = isExtraordinary;
			}

			public string GetDebugInfo()
			{
				return $"BattleTroopId: {BattleTroopId}. ReceivingCommanderId: {ReceivingCommanderId}.  IsExtraordinary: {IsExtraordinary}";
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Clients can never ask for essence directly; only the server can start this
				// command.
				if (!info.isServerCreatedRequest)
				{
					return Fail();
				}

				IBattleTroopState battleTroop = _battleFacade.Troops.Get(request.BattleTroopId);
				if (battleTroop == null)
				{
					// This check lets ResponseBuilder use the troop without a null check.
					return Fail();
				}
				
				// No essence will be generated if troop already gave, unless forcing an extraordinary allotment
				if (!request.IsExtraordinary && battleTroop.HasGivenEssence)
				{
					return Fail();
				}
				
				return Succeed();
			}
		}


		public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
		{
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override void BuildResponse(Request request, int clientID)
			{
				IBattleTroopState battleTroop = _battleFacade.Troops.Get(request.BattleTroopId);

				int receivingCommanderId = request.ReceivingCommanderId;
				// Example: Request(12) keeps -1 here, so the essence goes to the CommanderId of
				// troop 12.
				if (receivingCommanderId == -1)
				{
					receivingCommanderId = battleTroop.CommanderId;
				}
				
				// Adds one wallet request for each essence type and amount. A troop with no
				// essences adds none, but the Response is still built and the troop is still
				// marked as having given.
				foreach ((EssenceType essence, int essenceAmount) in battleTroop.Stats.Essences.GetAllEssences())
				{
					Add(new AddEssenceToWalletCommand.Request(receivingCommanderId, essence, essenceAmount));
				}

				// The Response carries the resolved commander id, never the -1 default.
				AddBattleResponse(new Response(request.BattleTroopId, receivingCommanderId, request.IsExtraordinary), true);
			}
		}


		public class Response : IDebuggableCommandResponse
		{
			public int BattleTroopId;
			public int ReceivingCommanderId;
			public bool IsExtraordinary;

			public Response(int battleTroopId, int receivingCommanderId, bool isExtraordinary)
			{
				BattleTroopId = battleTroopId;
				ReceivingCommanderId = receivingCommanderId;
				IsExtraordinary = isExtraordinary;
			}

			public string GetDebugInfo()
			{
				return $"BattleTroopId: {BattleTroopId}. ReceivingCommanderId: {ReceivingCommanderId}.  IsExtraordinary: {IsExtraordinary}";
			}
		}


		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// Extraordinary grants leave the flag unchanged, so a later normal grant still
				// passes validation.
				if (!response.IsExtraordinary)
				{
					_battleFacade.Troops.Get(response.BattleTroopId).HasGivenEssence = true;
				}
			}
		}
	}
}
