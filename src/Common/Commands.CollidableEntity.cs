/*
 * Message command marked obsolete in favour of AreaTrigger. Its response holds the interacting
 * commander, that commander's team and the triggering entity.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using System;
using UnityEngine;
namespace SongsOfConquest.Common
{
	[Obsolete("Use the AreaTrigger instead.")]
	public class MessageCommand : ICommandContainer
	{
		public class Response : ICommandResponse
		{
			public int InteractingCommanderId;

			public int InteractingCommanderTeamId;

			public int TriggerEntityId;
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
