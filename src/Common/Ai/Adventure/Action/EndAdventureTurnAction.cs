/*
 * AI action that ends the adventure turn. It sends an UpdateRoundData request marking a team as
 * ready through the command processor, and it is always executable.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    using System.Linq;

    using Zenject;
    using Gamestate;
    using Fennelia.Networking.Commands;   //  For ICommandProcessor
    using Fennelia.Utilities; //  For Async type
    using SongsOfConquest.Common.Adventure;

    public class EndAdventureTurnAction : AbstractPoolableAdventureAction
    {
        [Inject] private ICommandProcessor _commandProcessor;
        [Inject] ICommonAdventureFacade _adventureFacade;

        public override bool CanExecute => true;
        
        public override Async Execute()
        {
            // The first entry of CurrentTeams is the team marked ready. First throws if that
            // sequence is empty.
            _commandProcessor.SendRequest(new UpdateRoundDataCommand.Request(_adventureFacade.Teams.CurrentTeams.First().Id, UpdateRoundDataAction.SetTeamAsReady));
            return Async.MakePrecompleted();
        }
    }
}
