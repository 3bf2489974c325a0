using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	///     Command for cancelling an attack from a commander towards another.
	/// </summary>
	public class CancelAttackCommand : ICommandContainer
	{
		/// <summary>
		/// Failure codes start at 10 and count up: 10, 11 and 12.
		/// </summary>
		public const byte CommanderDoesNotExist = 10;
		public const byte ClientIsNotInCurrentTeam = CommanderDoesNotExist + 1;
		public const byte CommanderIsNotOnCurrentTeam = ClientIsNotInCurrentTeam + 1;

		#region Request
		/// <summary>
		///     Request holding the attacking and defending commanders of the cancelled attack.
		/// </summary>
		public class Request : ICommandRequest
		{
			public int DefendingCommanderId;

			public int AttackingCommanderId;

			public Request(int attackingCommanderId, int defendingCommanderId)
			{
				DefendingCommanderId = defendingCommanderId;
				AttackingCommanderId = attackingCommanderId;
			}
		}
		#endregion

		#region Validator
		/// <summary>
		///     Validator for this command.
		/// </summary>
		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] ICommonAdventureFacade _adventureFacade;

			/// <summary>
			///     Validation logic for this command.
			/// </summary>
			/// <param name="request">Command request to validate.</param>
			/// <param name="clientID">Requesting client's ID.</param>
			/// <param name="info">Additional information passed alongside the request.</param>
			/// <returns>Validation was succesful or not.</returns>
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// If the client requesting this isn't allowed to make a move; this request is invalid.
				if (!_adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID) && !info.isServerCreatedRequest)
					return Fail(ClientIsNotInCurrentTeam);

				// Only the attacker is validated. The defender may be missing, and the builder
				// handles that case.
				ICommanderState attacker = _adventureFacade.Commanders.Get(request.AttackingCommanderId);

				// If the attacker commander doesn't exist or is dead; this request is invalid.
				if (attacker == null || !attacker.IsAlive)
					return Fail(CommanderDoesNotExist);

				// If the attacker isn't on the requesting player's team; this request is invalid.
				if (!_adventureFacade.Teams.IsInCurrentTurn(attacker.TeamId))
					return Fail(CommanderIsNotOnCurrentTeam);

				// The same client and turn rules as for starting an attack apply.
				return Succeed();
			}
		}
		#endregion

		#region ResponseBuilder
		/// <summary>
		///     For each request, we create the appropriate response(s) detailing what should be done on the server and each
		///     client.
		/// </summary>
		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject] IServerAdventureFacade _adventureFacade;

			/// <summary>
			///     In this responsebuilder, we broadcast the cancelled attack and end any non-aggression pact
			///     between the attacking and the defending team.
			/// </summary>
			/// <param name="request"> Request that resulted in the building of this responses </param>
			/// <param name="clientID"> ClientID that the request originated from </param>
			protected override void Build(Request request, int clientID)
			{
				// The cancel is broadcast even if the defender no longer exists; the pact change
				// is then skipped.
				Add(new Response(request.AttackingCommanderId, request.DefendingCommanderId), ResponseProcessType.OnServerAndAllClients);
				ICommanderState defender = _adventureFacade.Commanders.Get(request.DefendingCommanderId);
				if (defender != null)
				{
					// The attacker passed validation as alive, so its team id is read without a
					// null check.
					int attackingTeamId = _adventureFacade.Commanders.Get(request.AttackingCommanderId).TeamId;
					int defendingTeamId = defender.TeamId;
					// Cancelling still ends the non-aggression pact in both directions, each with
					// its own reason: DidAttack for the attacker's team and WasAttacked for the
					// defender's team.
					Add(new SetNonAggressionPactStatusCommand.Request(attackingTeamId, defendingTeamId, false, SetNonAggressionPactStatusCommand.Reason.DidAttack));
					Add(new SetNonAggressionPactStatusCommand.Request(defendingTeamId, attackingTeamId, false, SetNonAggressionPactStatusCommand.Reason.WasAttacked));
				}
			}
		}
		#endregion

		#region Response
		/// <summary>
		///     Response that will be used to create a command that will be broadcasted and executed.
		/// </summary>
		public class Response : ICommandResponse
		{
			public int DefendingCommanderId;

			public int AttackingCommanderId;

			public Response(int attackingCommanderId, int defendingCommanderId)
			{
				DefendingCommanderId = defendingCommanderId;
				AttackingCommanderId = attackingCommanderId;
			}
		}

		#endregion

		#region ResponseExecutor
		/// <summary>
		///     Response executor for this command, defines what occurs to the adventure when this response gets executed.
		/// </summary>
		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			/// <summary>
			/// Scheduled for execution (also executed) on server as soon as command gets broadcasted,
			/// executing on other clients depends on what <see cref="ResponseProcessType"/> we marked this command with.
			/// </summary>
			protected override void Execute(Response response, ExecutorInfo info)
			{
				// Empty since we do not want anything executed on server when a battle gets cancelled
			}
		}
		#endregion
	}
}
