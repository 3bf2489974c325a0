/*
 * Sets one team's side of a non-aggression pact toward another team. The validator allows the
 * change only in adaptive simultaneous turn style, between two existing, living, human teams. The
 * status must actually change, the teams must not be partners and must belong to different
 * clients, and a client may only change its own team's side. The builder always emits the
 * response. When a pact both sides currently hold is being dropped and the two teams still share
 * an upcoming turn, it also queues a turn-style resort. The executor then stores the new status on
 * the from-team.
 */
using System.Linq;

namespace SongsOfConquest.Common.Adventure {

public class SetNonAggressionPactStatusCommand : global::Fennelia.Networking.ICommandContainer {
	[global::System.Serializable]
	public class Response : global::Fennelia.Networking.ICommandResponse {
		public int FromTeamId;
		public int ToTeamId;
		public bool NewStatus;
		public global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Reason Reason;
	}

	public class Request : global::Fennelia.Networking.ICommandRequest {
		public Request(int fromTeamId, int toTeamId, bool newStatus, global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Reason reason) {
			FromTeamId = fromTeamId;
			ToTeamId = toTeamId;
			NewStatus = newStatus;
			Reason = reason;
		}

		public int FromTeamId;
		public int ToTeamId;
		public bool NewStatus;
		public global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Reason Reason;
	}

	/// <summary>
	/// Carried through to the response; nothing in the validator or builder branches on it.
	/// </summary>
	public enum Reason {
		Player = 0,
		DidAttack = 1,
		WasAttacked = 2,
		DidPillage = 3,
		WasPillaged = 4,
		TookClaim = 5,
		HadClaimTaken = 6,
	}

	public class RequestValidator : global::Fennelia.Networking.AbstractCommandRequestValidator<global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Request> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
		protected override global::Fennelia.Networking.ValidationResult Validate(global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Request request, int clientID, global::Fennelia.Networking.ValidationInfo info) {
			if (_adventureFacade.Teams.CurrentTurnStyle != global::SongsOfConquest.Common.TurnStyle.AdaptiveSimultaneous) {
				return Fail();
			}
			global::SongsOfConquest.Common.Gamestate.ITeamState fromTeam = _adventureFacade.Teams.Get(request.FromTeamId);
			global::SongsOfConquest.Common.Gamestate.ITeamState toTeam = _adventureFacade.Teams.Get(request.ToTeamId);
			if (fromTeam == null || toTeam == null) {
				return Fail();
			}
			if (!fromTeam.IsAlive || !toTeam.IsAlive) {
				return Fail();
			}
			if (!fromTeam.IsHumanPlayer() || !toTeam.IsHumanPlayer()) {
				return Fail();
			}
			// Only the from-team's side is compared, so setting a side to the value it already has
			// fails even if the other side differs.
			_adventureFacade.Teams.GetNonAggressionPactStatus(request.FromTeamId, request.ToTeamId, out bool currentFromStatus, out _);
			if (request.NewStatus == currentFromStatus) {
				return Fail();
			}
			if (_adventureFacade.Teams.IsInPartnership(request.FromTeamId, request.ToTeamId)) {
				return Fail();
			}
			// Two teams driven by the same client cannot set pacts with each other.
			if (_adventureFacade.Teams.GetClientForTeam(request.FromTeamId) == _adventureFacade.Teams.GetClientForTeam(request.ToTeamId)) {
				return Fail();
			}
			// A server-created request passes regardless of client; otherwise the sending client
			// must belong to the from-team.
			return new global::Fennelia.Networking.ValidationResult(info.isServerCreatedRequest || _adventureFacade.Teams.GetContainsClient(request.FromTeamId, clientID));
		}
	}

	public class ResponseBuilder : global::Fennelia.Networking.AbstractCommandResponseBuilder<global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Request> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Server.Gamestate.IServerAdventureFacade _adventureFacade;
		protected override void Build(global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Request request, int clientID) {
			Add(new global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Response { FromTeamId = request.FromTeamId, ToTeamId = request.ToTeamId, NewStatus = request.NewStatus, Reason = request.Reason }, global::Fennelia.Networking.Commands.ResponseProcessType.ServerHostAndClients);
			// Only withdrawing can trigger the resort, and only when both sides currently hold the
			// pact, i.e. a mutual pact is being broken.
			if (!request.NewStatus) {
				_adventureFacade.Teams.GetNonAggressionPactStatus(request.FromTeamId, request.ToTeamId, out bool currentFromStatus, out bool currentToStatus);
				if (currentFromStatus && currentToStatus) {
					int index = _adventureFacade.Teams.GetRoundData().CurrentTurnIndex;
					global::System.Collections.Generic.List<global::SongsOfConquest.Common.AdventureTurn> turnQueue = _adventureFacade.Teams.GetRoundData().TurnQueue;
					// Scans from the current turn to the end of the queue; e.g. with turns
					// [A,B],[C] at index 0, breaking the pact between A and B finds both in turn 0
					// and queues one resort.
					for (int i = index; i < turnQueue.Count; i++) {
						if (turnQueue[i].Teams.Any((attd) => {
							return (attd.TeamId == request.FromTeamId);
						})) {
							if (turnQueue[i].Teams.Any((attd) => {
								return (attd.TeamId == request.ToTeamId);
							})) {
								base.Add(new global::SongsOfConquest.Common.Adventure.UpdateAndResortTurnStyleCommand.Request(global::SongsOfConquest.Common.TurnStyle.AdaptiveSimultaneous));
								// Returns after the first shared turn so the resort request is
								// queued at most once.
								return;
							}
						}
					}
				}
			}
		}
	}

	public class ResponseExecutor : global::Fennelia.Networking.AbstractCommandResponseExecutor<global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Response> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
		protected override void Execute(global::SongsOfConquest.Common.Adventure.SetNonAggressionPactStatusCommand.Response response, global::Fennelia.Networking.ExecutorInfo info) {
			_adventureFacade.Teams.Get(response.FromTeamId).SetNonAggressionPactStatus(response.ToTeamId, response.NewStatus);
		}
	}
}

}
