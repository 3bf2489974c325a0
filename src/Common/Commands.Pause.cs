/*
 * Pauses command handling on clients for a set duration by handing a timed delay to the command
 * waiter.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client;
using Zenject;
namespace SongsOfConquest.Common
{
	public class PauseCommand : ICommandContainer
	{
		public class Response : ICommandResponse
		{
			public float Duration;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[InjectOptional]
			private ICommandWaiter _commandWaiter;

			[Inject]
			private IAsyncTaskProcessor _asyncTaskProcessor;

			[Inject]
			private ITime _time;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// The server skips the pause, so only clients wait. The delay of Duration is
				// measured with the injected ITime and labelled "Pause Command".
				if (!info.isServer)
				{
					_commandWaiter.Wait(_asyncTaskProcessor.Delay(response.Duration, _time), "Pause Command");
				}
			}
		}
	}
}
