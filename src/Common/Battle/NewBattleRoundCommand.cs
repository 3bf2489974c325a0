/*
 * Starts a new battle round, on the server's order only. The builder adds one round response, then
 * one essence generation request for each battle commander. Executing the response clears every
 * troop's per-round attack, move, retaliation and opportunity-attack counters and its essence
 * flag. It also resets the attacker's and the defender's spell count for the round.
 */
using Fennelia.Networking;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class NewBattleRoundCommand : ICommandContainer
    {
        public class Request : ICommandRequest { }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only the server can start a round.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(NewBattleRoundCommand.Request request, int clientID)
            {
                // The round response is added before any essence request, so the counters are
                // reset first in the order the commands are added.
                AddBattleResponse(new Response(), true, true);

                foreach (var commander in _battleFacade.Commanders.All)
                {
                    Add(new CommanderGenerateEssenceCommand.Request(commander.Id));
                }
            }
        }

        public class Response : ICommandResponse { }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void Execute(NewBattleRoundCommand.Response response, ExecutorInfo info)
            {
                for (int i = 0 ; i < _battleFacade.Troops.All.Count ; i++)
                {
                    var troopState = _battleFacade.Troops.All[i];
                    troopState.AttacksMade = 0;
                    troopState.MovesTaken = 0;
                    troopState.RetaliationsMade = 0;
                    troopState.AttacksOfOpportunityMade = 0;
                    troopState.HasGivenEssence = false;
                }

                // Only the attacker and defender commanders are reset here, while the builder
                // walks Commanders.All.
                _battleFacade.Commanders.Attacker.SpellsCastDuringCurrentBattleRound = 0;
                _battleFacade.Commanders.Defender.SpellsCastDuringCurrentBattleRound = 0;
            }
        }

    }
}
