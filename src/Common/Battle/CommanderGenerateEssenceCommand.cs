/*
 * Pays a commander's essence income into its wallet during battle. The validator accepts only
 * server-created requests for an existing commander whose wallet is not flagged AlwaysEmpty. For
 * each EssenceType value, the response builder reads the commander's essence stat and queues one
 * AddEssenceToWalletCommand request. Types whose amount is zero also get a request.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using System;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class CommanderGenerateEssenceCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;

            public Request(int commanderId)
            {
                CommanderId = commanderId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                ICommanderState commander = _battleFacade.Commanders.Get(request.CommanderId);

                if (commander == null || commander.EssenceWallet.AlwaysEmpty)
                {
                    return Fail();
                }

                return Succeed();
            }
        }


        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                ICommanderState commander = _battleFacade.Commanders.Get(request.CommanderId);

                // Enum.GetValues yields boxed values, hence the casts back to EssenceType.
                foreach (var essence in Enum.GetValues(typeof(EssenceType)))
                {
                    int amount = commander.Stats.Essences.GetValue((EssenceType)essence);

                    Add(new AddEssenceToWalletCommand.Request(commander.Id, (EssenceType)essence, amount));
                }
            }
        }
    }
}
