/*
 * Compacts a commander's backpack so that its artifacts occupy positions 0 to n-1 in their current
 * order. Requests are accepted under the same commander and team checks as the other artifact
 * commands.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	public class PackBackpackCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int CommanderId;

			public Request(int commanderId)
			{
				this.CommanderId = commanderId;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				var commander = _adventureFacade.Commanders.Get(request.CommanderId);
				if (commander == null)
					return Fail();
				var commanderTeam = _adventureFacade.Teams.Get(commander.TeamId);
				bool isAIPlayer = commanderTeam.IsAiPlayer();
				return new ValidationResult(isAIPlayer || info.isServerCreatedRequest || _adventureFacade.Teams.GetContainsClient(commanderTeam.Id, clientID));
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			ICommonAdventureFacade _adventureFacade;

			protected override void Build(Request request, int clientID)
			{
				// The order comes from the stored PositionIndex values, so packing keeps the
				// artifacts' relative order.
				var artifactsInBackpack = _adventureFacade.Artifacts.GetForOwner(request.CommanderId, InventorySlot.None).OrderBy(a => a.PositionIndex).ToArray();
				for(int i=0;i<artifactsInBackpack.Length;i++)
				{
					var currentArtifact = artifactsInBackpack[i];
					// Only artifacts that are out of place get a move request. For example,
					// backpack positions 0, 3 and 4 produce moves for the second and third
					// artifacts to positions 1 and 2.
					if (currentArtifact.PositionIndex != i)
						Add(new RearrangeArtifactCommand.Request(currentArtifact.Id, InventorySlot.None, i));
				}
			}
		}
	}
}
