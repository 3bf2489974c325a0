/*
 * When a troop dies in an active battle and GetAllAlliesOf still returns troops for it, the
 * commander of the other team generates essence from it. It does so once per point of that
 * commander's EssenceLeech stat.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using System.Linq;

namespace SongsOfConquest.Server.Battle
{
    public class EssenceLeechReactiveSystem : AbstractReactiveSystem
    {
	    private IServerCommandProcessor _commandProcessor;
	    private IServerBattleFacade _battleFacade;

        public EssenceLeechReactiveSystem(
	        IServerCommandProcessor commandProcessor, 
	        IServerBattleFacade battleFacade)
        {
	        _commandProcessor = commandProcessor;
	        _battleFacade = battleFacade;
        }
        public override void HandleResponseExecuted(ICommandResponse response)
        {
	        if (!_battleFacade.IsBattleActive || response is not DamageBattleTroopCommand.Response damageResponse || damageResponse.Damage.SizeAfter > 0)
	        {
		        return;
	        }

	        IBattleTroopState deceasedTroop = _battleFacade.Troops.Get(damageResponse.Damage.StateId);
	        if (_battleFacade.Troops.GetAllAlliesOf(deceasedTroop).Any() == false)
	        {
		        return;
	        }
	        
	        // Only the attacking and defending teams are considered: a troop not on the attacking
	        // team makes the attacking team the opponent.
	        ITeamState surrivingOpponentTeam = deceasedTroop.TeamId == _battleFacade.Teams.AttackingTeam.Id
		        ? _battleFacade.Teams.DefendingTeam
		        : _battleFacade.Teams.AttackingTeam;

	        ICommanderState supportCommander = _battleFacade.Commanders.GetForTeam(surrivingOpponentTeam.Id);
	        int essenceLeech = supportCommander.Stats.EssenceLeech.GetValue();
	        // Sends one generate-essence request per stat point. A value of 3 sends three
	        // requests, and zero or a negative value sends none.
	        for (int i = 0; i < essenceLeech; i++)
	        {
		        _commandProcessor.ProcessServerRequest(new TroopGenerateEssenceCommand.Request(deceasedTroop.Id, supportCommander.Id, true));
	        }
        }
    }
}
