/*
 * Server command facade that hooks the shared response handling onto the server command processor.
 * It runs lobby requests directly through ProcessServerRequest instead of sending them with
 * SendRequest as the client facade does.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.BattleOnly
{
	public class ServerCommandsBattleOnlyLobbyFacade : CommonCommandsBattleOnlyLobbyFacade, IServerCommandsBattleOnlyLobbyFacade, IInitializable, IDisposable
	{
		private readonly IServerCommandProcessor _commandProcessor;

		[Inject]
		protected ServerCommandsBattleOnlyLobbyFacade (IServerCommandProcessor commandProcessor)
		{
			_commandProcessor = commandProcessor;
		}

		public void Initialize()
		{
			// Until Initialize runs, OnCommand listeners receive no server responses; Dispose
			// unhooks the same handler.
			_commandProcessor.OnResponseExecuted += HandleResponseDelegate;
		}

		public void Dispose()
		{
			_commandProcessor.OnResponseExecuted -= HandleResponseDelegate;
		}
		
		protected override void OnResponseExecuted(ICommandResponse r)
		{
		}

		protected override ValidationResult ValidateRequest(ICommandRequest request)
		{
			return _commandProcessor.ValidateRequest(request, -1);
		}

		protected override void ProcessRequest(ICommandRequest request)
		{
			_commandProcessor.ProcessServerRequest(request);
		}
		
	}
}
