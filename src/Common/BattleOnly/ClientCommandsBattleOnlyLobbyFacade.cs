/*
 * Client command facade that hooks the shared response handling onto the client command processor
 * and forwards lobby requests with SendRequest. Requests made through the base class therefore
 * leave this machine instead of running locally.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.BattleOnly
{
	public class ClientCommandsBattleOnlyLobbyFacade : CommonCommandsBattleOnlyLobbyFacade, IClientCommandsBattleOnlyLobbyFacade, IInitializable, IDisposable
	{
		private readonly IClientCommandProcessor _commandProcessor;

		[Inject]
		protected ClientCommandsBattleOnlyLobbyFacade (IClientCommandProcessor commandProcessor)
		{
			_commandProcessor = commandProcessor;
		}

		public void Initialize()
		{
			// Initialize must run before responses arrive, or OnCommand listeners receive nothing;
			// Dispose removes the same handler.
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
			return _commandProcessor.ValidateRequest(request);
		}

		protected override void ProcessRequest(ICommandRequest request)
		{
			_commandProcessor.SendRequest(request);
		}
	}
}
