/*
 * Records that a trigger fired. The response names which of nine trigger sources ran, the
 * interacting commander and team, and the triggering entity or commander with its position and
 * team. It also carries the serialized trigger data, the trigger index and a random seed.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
namespace SongsOfConquest.Common
{
	public class TriggerExecutedCommand : ICommandContainer
	{
		public enum TriggerSource
		{
			EntityAreaTrigger,
			EntityInteraction,
			CommanderAreaTrigger,
			CommanderPreBattleTrigger,
			CommanderPostBattleTrigger,
			EntityPreBattleTrigger,
			EntityPostBattleTrigger,
			CommanderPostDeathTrigger,
			EntityPostDeathTrigger
		}

		public class Response : ICommandResponse
		{
			public TriggerSource Source;

			public int InteractingCommanderId;

			public int InteractingCommanderTeamId;

			public int TriggerEntityId;

			public int TriggerCommanderId;

			public Vector2Int TriggerCommanderPosition;

			public int TriggerCommanderTeamId;

			public CommanderTriggerData SerializedTriggerData;

			public int TriggerIndex;

			public int RandomSeed;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			/// <summary>
			/// Executing the response has no effect here.
			/// </summary>
			protected override void Execute(Response response, ExecutorInfo info)
			{
			}
		}
	}
}
