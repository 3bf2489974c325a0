/*
 * Puts a client into a team slot. The validator runs its checks in a fixed order (handshake off,
 * team exists, team alive, no forced or active AI, network team exists, no client already present)
 * and returns a distinct code for each failure. The builder picks the display name, applies the
 * join through the server facade and emits the join response. It then requests a random faction
 * and a random starting commander for the team. The executor applies the response to the local
 * team state: AI off, stored name, partnership index and ready flag.
 */
namespace SongsOfConquest.Common.Lobby.Commands {
	using System.Linq;
	using Zenject;
	using Fennelia.Networking;
	using Fennelia.Networking.Commands;
	using SongsOfConquest.Common.Ai;
	using static SongsOfConquest.Common.Map.MapFormat;
	using SongsOfConquest.Client.UI;

	public class JoinTeamLobbyCommand : ICommandContainer {
		public class Request : ICommandRequest {
			public int TeamId;
			public int ClientId;
			public string Nickname;

			public Request(int teamId, int clientId, string nickname) {
				this.TeamId = teamId;
				this.ClientId = clientId;
				this.Nickname = nickname;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request> {
			/// <summary>
			/// Failure codes passed to Fail, one per check, numbered upward from 10.
			/// </summary>
			public const byte NoSuchTeamState = 10;
			public const byte TeamIsDead = 11;
			public const byte CantJoinTeamWithAI = 12;
			public const byte NoSuchNetworkTeam = 13;
			public const byte TeamIsNotEmpty = 14;
			public const byte LobbyIsHandshaking = 15;

			[Inject] private ICommonLobbyFacade _facade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
				if (_facade.HandshakeState != LobbyHandshakeState.Off) {
					return Fail(LobbyIsHandshaking);
				}
				var teamState = _facade.GetTeamState(request.TeamId);
				if (teamState == null) {
					return Fail(NoSuchTeamState);
				}
				if (!teamState.IsAlive) {
					return Fail(TeamIsDead);
				}
				//custom maps can get a forced ai!
				var forcedAi = _facade.CurrentMap.ForcedAis.FirstOrDefault(x => x.Team == request.TeamId);
				// Blocks a team the map forces to AI even while its AiMode is currently Off, and
				// also any team that is already running AI.
				if ((forcedAi != null && forcedAi.IsForced) || teamState.AiMode != SongsOfConquest.Common.Ai.AiMode.Off) {
					return Fail(CantJoinTeamWithAI);
				}
				if (_facade.GetNetworkTeam(request.TeamId) == null) {
					return Fail(NoSuchNetworkTeam);
				}
				if (_facade.HasClient(request.TeamId)) {
					return Fail(TeamIsNotEmpty);
				}
				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
			[Inject] private IServerLobbyFacade _facade;
			[Inject] private IPlatformNameManager _platformNameManager;

			protected override void Build(Request request, int clientID) {
				var teamState = _facade.GetTeamState(request.TeamId);
				// In the lobby the requested nickname is used. In any other state the team keeps
				// its stored name. teamState is not null-checked here and depends on the validator
				// having found it.
				var nickname = (_facade.StateType == LobbyStateType.Lobby) ? request.Nickname : teamState.StoredName;
				if (_facade.StateType == LobbyStateType.Lobby) {
					// A name forced by the map replaces the nickname, but only in the Lobby state.
					var forcedName = _facade.CurrentMap.ForcedNames.FirstOrDefault(x => x.Team == request.TeamId);
					if (forcedName != null) {
						nickname = forcedName.Name;
					}
				}
				_facade.JoinTeam(request.TeamId, request.ClientId, nickname);
				Add(new Response(request.TeamId, nickname, request.ClientId), ResponseProcessType.LimitOne);
				// Every join re-rolls the faction and resets the commander to random, through
				// requests that are validated separately.
				Add(new SetFactionLobbyCommand.Request(request.TeamId, (int)SongsOfConquest.FactionTypesExtensions.GetRandomSpecificFaction()));
				Add(new SetStartingWielderLobbyCommand.Request(request.TeamId, CommanderReference.Random));
			}
		}

		public class Response : ICommandResponse {
			public int TeamId;
			public string Name;
			public int JoinedClientId;

			public Response(int teamId, string name, int joinedClientId) {
				this.TeamId = teamId;
				this.Name = name;
				JoinedClientId = joinedClientId;
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
			[Inject] private ICommonLobbyFacade _facade;

			protected override void Execute(Response response, ExecutorInfo info) {
				var teamState = _facade.GetTeamState(response.TeamId);
				teamState.AiMode = AiMode.Off;
				teamState.StoredName = response.Name;

				// Set the partnership index to a forced value, otherwise the team id, at first join time
				var forcedPartnership = _facade.CurrentMap.ForcedPartnerships.FirstOrDefault(fp => fp.Team == teamState.Id);
				if (forcedPartnership != null && forcedPartnership.Partnership != ForcedPartnershipSetting.NotForced) {
					// Any forced value other than NotForced wins, in every state. While loading a
					// save the index is otherwise left as stored. For example, in the lobby team 3
					// with no forced partnership gets index 3, which puts it in a partnership of
					// its own.
					teamState.PartnershipIndex = (int)forcedPartnership.Partnership;
				} else if (_facade.StateType != LobbyStateType.Loading) {
					teamState.PartnershipIndex = teamState.Id;
				}

				// Collects every team the joining client is in, which can include this one.
				var teamsWithClient = _facade.AllTeams.Where(x => _facade.IsClientInTeam(x.Id, response.JoinedClientId)).ToList();

				// The new team is marked ready if any team held by the same client is ready, so a
				// client with several teams keeps one ready state across them.
				teamState.IsReadyToStart = teamsWithClient.Any(x => x.IsReadyToStart);
			}
		}
	}
}
