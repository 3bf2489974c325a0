/*
 * Records, for both sides of a battle on the adventure map, where the battle happened and a name
 * for the opposing encounter. Only the response side is defined. The executor looks up both
 * commanders and their teams and writes LastBattleLocation and LastBattleEncounterName into each
 * team's Statistics.
 */
using Fennelia.Networking;
using UnityEngine;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class ShowBattleCommand : ICommandContainer
    {
        public class Response : ICommandResponse
        {
            public Vector2Int BattleLocation;
            public int AttackingCommanderId;
            public int DefendingCommanderId;

            public Response(Vector2Int battleLocation, int attackingCommanderId, int defendingCommanderId)
            {
                BattleLocation = battleLocation;
                AttackingCommanderId = attackingCommanderId;
                DefendingCommanderId = defendingCommanderId;
            }
        }


        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Outside Adventure game mode the response changes nothing.
                if (_adventureFacade.GameMode != Game.GameMode.Adventure)
                {
                    return;
                }


                ICommanderState attackingCommander =
                    _adventureFacade.Commanders.Get(response.AttackingCommanderId);
                ITeamState attackingTeam = _adventureFacade.Teams.Get(attackingCommander.TeamId);

                ICommanderState defendingCommander =
                    _adventureFacade.Commanders.Get(response.DefendingCommanderId);

                string GetEncounterName(ICommanderState state)
                {
                    if (!string.IsNullOrEmpty(defendingCommander.EncounterName))
                    {
                        return defendingCommander.EncounterName;
                    }

                    return state.Reference.Name;
                }

                ITeamState defendingTeam = _adventureFacade.Teams.Get(defendingCommander.TeamId);

                // Both teams get the same location. Each team's encounter name comes from the
                // commander on the other side: the attacking team's from the defender, the
                // defending team's from the attacker.
                attackingTeam.Statistics.LastBattleLocation = response.BattleLocation;
                defendingTeam.Statistics.LastBattleLocation = response.BattleLocation;
                attackingTeam.Statistics.LastBattleEncounterName = GetEncounterName(defendingCommander);
                defendingTeam.Statistics.LastBattleEncounterName = GetEncounterName(attackingCommander);
            }
        }
    }
}
