/*
 * Command with an empty response marking the end of a trigger series; its executor takes no
 * action.
 */
using Fennelia.Networking;
namespace SongsOfConquest.Common
{
	public class TriggerSeriesCompletedCommand : ICommandContainer
	{
		public class Response : ICommandResponse
		{
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			protected override void Execute(Response response, ExecutorInfo info)
			{
			}
		}
	}
}
