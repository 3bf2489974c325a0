/*
 * Server-side commands that fit clients to the team slots of the current map. The top command's
 * builder queues a leave pass and then a join pass. The leave pass empties teams whose index is
 * past the map's player count, or turns off their AI. The join pass places clients that hold no
 * team into open human slots. All three validators reject any request the server did not create,
 * and both passes only emit further requests, each of which goes through its own command's
 * validator.
 */
namespace SongsOfConquest.Common.Lobby.Commands {
	using System.Linq;
	using Zenject;
	using Fennelia.Networking;

	public class AutoAssignClientsLobbyCommand : ICommandContainer {
		public class Request : ICommandRequest {
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request> {
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
				if (!info.isServerCreatedRequest) {
					return Fail();
				}
				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
			protected override void Build(Request request, int clientID) {
				// The leave pass is queued before the join pass, so that surplus slots are handled
				// before open slots are handed out.
				Add(new AutoLeaveTeamsLobbyCommand.Request());
				Add(new AutoJoinTeamsLobbyCommand.Request());
			}
		}
	}

	public class AutoJoinTeamsLobbyCommand : ICommandContainer {
		public class Request : ICommandRequest {
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request> {
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
				if (!info.isServerCreatedRequest) {
					return Fail();
				}
				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
			[Inject] private IServerLobbyFacade _facade;

			protected override void Build(Request request, int clientID) {
				// Collects the indices 0 to player count minus 1 whose team exists, has no client
				// and has AI off, with the lowest index first. For example, on a 4-player map
				// where team 1 has a client and team 3 runs AI, the queue holds 0 and 2.
				var missingTeams = new System.Collections.Generic.Queue<int>();
				for (var i = 0; i < _facade.CurrentMap.GetTotalPlayerCount(); i++) {
					var teamState = _facade.GetTeamState(i);
					if (teamState == null) {
						continue;
					}
					if (!_facade.HasClient(i) && teamState.AiMode == SongsOfConquest.Common.Ai.AiMode.Off) {
						missingTeams.Enqueue(i);
					}
				}
				if (missingTeams.Count > 0) {
					//if peers don't have any team
					var peerWithoutTeams = _facade.GetAllClients().Where(x => _facade.GetForClient(x).Length == 0).ToList();
					foreach (var peerId in peerWithoutTeams) {
						// Once the open slots run out, the remaining clients stay without a team.
						if (missingTeams.Count <= 0) {
							break;
						}
						// SingleOrDefault throws if two network players share this ClientID. If no
						// player matches, the join is sent with an empty nickname.
						var peer = _facade.NetworkPlayerManager.All.SingleOrDefault(x => x.ClientID == peerId);
						string peerName = string.Empty;
						if (peer != null) {
							peerName = peer.Name;
						}
						// Pairs each client with the next lowest open slot. With clients 5 and 7
						// and a queue of 0 and 2, client 5 joins team 0 and client 7 joins team 2.
						Add(new JoinTeamLobbyCommand.Request(missingTeams.Dequeue(), peerId, peerName));
					}
				}
			}
		}
	}

	public class AutoLeaveTeamsLobbyCommand : ICommandContainer {
		public class Request : ICommandRequest {
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request> {
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
				if (!info.isServerCreatedRequest) {
					return Fail();
				}
				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
			[Inject] private IServerLobbyFacade _facade;
			[Inject] private SongsOfConquest.Common.Ai.IAiAdventureDifficultySettings _adventureDifficultySettings;

			protected override void Build(Request request, int clientID) {
				// Walks every team in AllTeams but changes only those at an index equal to or
				// above the map's player count. With 8 teams on a 4-player map, indices 4 to 7 are
				// handled. The index decides which teams are touched, while the emitted requests
				// use teamState.Id.
				for (var i = 0; i < _facade.AllTeams.Length; i++) {
					var teamState = _facade.AllTeams[i];
					//teams beyond the map's player count
					if (i >= _facade.CurrentMap.GetTotalPlayerCount()) {
						//leave team
						if (teamState.AiMode == SongsOfConquest.Common.Ai.AiMode.Off) {
							// A team with AI off is left, so whoever holds it is removed.
							Add(new LeaveTeamLobbyCommand.Request(teamState.Id));
						}
						//turn AI off
						else {
							// An AI-controlled team is not left. Its AI is switched off and its
							// difficulty reset to the default instead.
							Add(new SetAiModeLobbyCommand.Request(teamState.Id, SongsOfConquest.Common.Ai.AiMode.Off,
							 _adventureDifficultySettings.GetDefaultDifficulty()));
						}
					}
				}
			}
		}
	}
}
