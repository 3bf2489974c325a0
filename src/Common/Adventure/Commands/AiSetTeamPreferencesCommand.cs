/*
 * Server-only command that stores a team's AI selector entries and game phase. The request carries
 * team id, entries, phase and a force flag; the validator passes it only when it is both validated
 * on the server and created by the server, so a client-created request fails. The builder writes
 * straight into the team's AI selector state and adds no response.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Common.Adventure.Commands
{
	using Fennelia.Networking;
	using SongsOfConquest.Server.Gamestate;
	using Zenject;

	public class AiSetTeamPreferencesCommand : ICommandContainer
	{
		
		public class Request : ICommandRequest
		{
			public int TeamId;
			public AiSelectorState.Entry[] SelectorStateEntries;
			public SongsOfConquest.Common.Ai.Adventure.Calculator.AiGamePhase Phase;
			public bool Force;

			public Request(int teamId, AiSelectorState.Entry[] selectorStateEntries, 
				SongsOfConquest.Common.Ai.Adventure.Calculator.AiGamePhase phase, bool force = false)
			{
				TeamId = teamId;
				SelectorStateEntries = selectorStateEntries;
				Phase = phase;
				Force = force;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
			}
		}
		
		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			
			[Inject] private IServerAdventureFacade _serverAdventureFacade;
			
			protected override void Build(Request request, int clientID)
			{
				var team = _serverAdventureFacade.Teams.Get(request.TeamId);

				// Existing selections are kept unless the phase is still None or no entries exist;
				// Force overwrites regardless. Example: phase Mid with entries set and Force false
				// leaves the state untouched.
				if (team.Ai.SelectorState.Phase == SongsOfConquest.Common.Ai.Adventure.Calculator.AiGamePhase.None 
				    || team.Ai.SelectorState.Entries == null 
				    || request.Force)
				{
					team.Ai.SelectorState.Entries = request.SelectorStateEntries;
					team.Ai.SelectorState.Phase = request.Phase;
				}
			}
		}
	}
}
