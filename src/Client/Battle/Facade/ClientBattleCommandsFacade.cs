/*
 * Client side of the battle command facade: it builds command requests and sends them through the
 * client command processor instead of running them locally. The base class gets the same
 * processor, state and serializer, and it calls back through the overridden ValidateRequest,
 * ProcessRequest and OnResponseExecuted hooks. Incoming responses pass through OnResponseExecuted.
 * There, a client-disconnected response raises OnClientDisconnected with the affected team ids
 * before the base handling runs. WillServerEndTurn asks the processor to validate an auto end-turn
 * request as the server would, without sending it.
 */
using System;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Client.Battle.Facade
{
    //==================================================================================================================
    public class ClientBattleCommandsFacade : CommonBattleCommandsFacade, IClientBattleCommandsFacade
    {
        //--------------------------------------------------------------------------------------------------------------
        private readonly IClientCommandProcessor _clientCommandProcessor;

        //--------------------------------------------------------------------------------------------------------------
        public Action<ClientDisconnectedPayload> OnClientDisconnected { get; set; }
        
        //--------------------------------------------------------------------------------------------------------------
        [Inject]
        public ClientBattleCommandsFacade(IBattleState battleState, IClientCommandProcessor commandProcessor,
            IObjectSerializer objectSerializer)
            : base(battleState, objectSerializer, commandProcessor)
        {
            // The processor is kept under its client interface for the SendRequest and
            // ValidateRequestAsServer calls below.
            _clientCommandProcessor = commandProcessor;
        }
        
        //--------------------------------------------------------------------------------------------------------------
        #region Battle/Server

        //--------------------------------------------------------------------------------------------------------------
        public void Ready()
        {
            // Nothing changes locally here; the start request is only sent, and any result comes
            // back later as a response.
            ProcessRequest(new StartBattleCommand.Request());
        }

        //--------------------------------------------------------------------------------------------------------------
        protected override void OnResponseExecuted(ICommandResponse r)
        {
            switch (r)
            {
                // Disconnect responses reach listeners first. Every response, this one included,
                // then falls through to the base handler.
                case OnClientDisconnectedCommand.Response disconnectedResponse:
                    OnClientDisconnected.SafeInvoke(new ClientDisconnectedPayload(disconnectedResponse.TeamIds));
                    break;
            }

            base.OnResponseExecuted(r);
        }

        //--------------------------------------------------------------------------------------------------------------
        public void UpdateSpellbookQuickbar(int commanderId, int[] quickbar)
        {
            ProcessRequest(new UpdateBattleSpellQuickbarCommand.Request(commanderId, quickbar));
        }
        
        //-----------------------------------------------------------------------------------------------------------
        public bool WillServerEndTurn()
        {
            // The request is validated for the troop whose turn it currently is. Success means the
            // server would accept an automatic end of that troop's turn, and no request is sent.
            var validationResult = _clientCommandProcessor.ValidateRequestAsServer(new AutoEndBattleTurnCommand.Request(BattleState.CurrentTroopId));
            return validationResult.success;
        }

        //--------------------------------------------------------------------------------------------------------------
        public void TurnOnAiAutoBattler(int teamId)
        {
            // Hands the team to the AI in auto-battle mode at Worthy difficulty, scoped to the
            // battle realm.
            ProcessRequest(new SetAiModeCommand.Request(teamId, AiMode.AutoBattle, AiDifficulty.Worthy, SetAiModeCommand.Realm.Battle));
        }
        
        #endregion
        
        //--------------------------------------------------------------------------------------------------------------
        #region PassThroughs

        //--------------------------------------------------------------------------------------------------------------
        protected override bool ValidateRequest(ICommandRequest request)
        {
            // Only the success flag of the validation result is returned to the base class.
            return _clientCommandProcessor.ValidateRequest(request).success;
        }

        //-----------------------------------------------------------------------------------------------------------
        protected override void ProcessRequest(ICommandRequest request)
        {
            // Overriding the base processing hook routes every request from this facade, such as
            // Ready's, out through SendRequest.
            _clientCommandProcessor.SendRequest(request);
        }

        #endregion
        
        //--------------------------------------------------------------------------------------------------------------
    }
}
