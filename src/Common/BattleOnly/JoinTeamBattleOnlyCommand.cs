/*
 * Handles a client or a CPU claiming a battle-only lobby team with an army. The validator accepts
 * the request only while the team has no client. The server-side builder then names the team and
 * either seats the client on it or switches the team to AI. Next it creates the commander and
 * troops, falling back to a single troop when the army fails validation, and assigns each troop a
 * spawn point from the loaded map. Finally it stores everything on the team state and broadcasts
 * whether all other teams already have troops. The client-side executor does nothing with that
 * response.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Map;
using System;
using System.Linq;
using SongsOfConquest.Common.Details;
using Zenject;

namespace SongsOfConquest.Common.BattleOnly
{
    public class JoinTeamBattleOnlyCommand : ICommandContainer
    {
        /// <summary>
        /// Carries the target team id, the name applied to the team and the army to build from.
        /// </summary>
        public class Request : ICommandRequest
        {
            public int TeamId;
            public string Nickname;
            public BattleOnlyArmyDefinition Army;
            
            public Request(
                int teamId, 
                string nickName, 
                BattleOnlyArmyDefinition army)
            {
                this.TeamId = teamId;
                this.Nickname = nickName;
                this.Army = army;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] 
            private ICommonBattleOnlyLobbyFacade _facade;
            
            protected override ValidationResult Validate(
                Request request, 
                int clientID, 
                ValidationInfo info)
            {
                // Succeeds only while HasClient is false for the requested team, so a join on a
                // team that already has a client is refused.
                if (!_facade.HasClient(request.TeamId))
                {
                    return Succeed();
                }

                return Fail();
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] 
            private IServerBattleOnlyLobbyFacade _facade;

            [Inject] 
            private IFactionLookup _factionLookup;
            
            [Inject]
            private IAdventureStateFactory _adventureStateFactory;

            [Inject]
            private IObjectSerializer _objectSerializer;

            [Inject]
            private IMapEntityManifestRetriever _mapEntityManifestRetriever;
            
            protected override void Build(Request request, int clientID)
            {
                // An unknown team id ends the build with no state change and no response.
                if (_facade.GetTeamState(request.TeamId) == null)
                {
                    return;
                }

                //sets the team name based on the nickname
                _facade.NetworkTeamManager.SetName(request.TeamId, request.Nickname);
                
                // If the clientID is valid, we force them onto the team, otherwise assume they are a CPU
                if (clientID >= 0)
                {
                    _facade.NetworkTeamManager.ForceJoin(clientID, request.TeamId);
                }
                else
                {
                    // A negative clientID turns the team into an AI team at the Worthy difficulty.
                    _facade.GetTeamState(request.TeamId).AiMode = AiMode.On;
                    _facade.GetTeamState(request.TeamId).AiDifficulty = AiDifficulty.Worthy;
                }

                _facade.NetworkTeamManager.SetComputerControlled(clientID, false);

                // Reads the faction stored on the team before the build runs; this value is later
                // replaced by the commander's TeamFactionIndex.
                int factionIndex = _facade.GetTeamState(request.TeamId).FactionIndex;

                //we set the commander and troops based on the ID of the commander and troops
                CommanderState commander = _adventureStateFactory.CreateCommander(
                    request.TeamId,
                    factionIndex,
                    request.Army.Commander,
                    GameMode.Battle,
                    _facade.GenerateUniqueId) as CommanderState;
                
                // The factory result is cast with 'as', so a result that is not a CommanderState
                // becomes null; throwing here stops the build before any team state is written or
                // any response is added.
                if (commander == null)
                {
                    throw new Exception($"Unable to create commander: {request.Army.Commander.Name}");
                }

                TroopState[] troops;
                //if it's not a valid army we set trash troops.
                if (!BattlegroundsArmyValidator.IsValidArmy(request.Army, _factionLookup))
                {
                    // An army that fails validation is replaced by one troop: the commander's
                    // faction, unit index 0, size 1, vanilla upgrade.
                    troops = new TroopState[]
                    {
                        _adventureStateFactory.CreateTroop(
                            request.TeamId,
                            commander.Id,
                            commander.TeamFactionIndex,
                            0,
                            1,
                            TroopUpgradeType.Vanilla,
                            _facade.GenerateUniqueId) as TroopState,
                    };
                }
                else
                {
                    //else we set the troops from the request
                    troops = request.Army
                        .Troops
                        .Select(x => _adventureStateFactory.CreateTroop(
                            request.TeamId,
                            commander.Id,
                            x.FactionIndex,
                            x.UnitIndex,
                            x.Size,
                            x.UpgradeType,
                            _facade.GenerateUniqueId) as TroopState)
                        .ToArray();
                }

                // Reassign the FormationIndex now that the troops are filled
                var map = _facade.LoadMap();
                // The placement calculator receives the troops created above and the loaded map;
                // its last argument is true only when the request is for team 0.
                var placements =
                    BattleTroopPlacementCalculator.GetCalculatedTroopPlacements(
                        _objectSerializer,
                        _mapEntityManifestRetriever, troops, map, request.TeamId == 0);

                // Matches each placement to a troop by Id and copies its spawn point into
                // FormationIndex; a troop that no placement names keeps the FormationIndex it was
                // created with.
                foreach(var placement in placements)
                {
                    foreach(var troop in troops)
                    {
                        if(troop.Id == placement.TroopId)
                        {
                            troop.FormationIndex = placement.SpawnpointId;
                            break;
                        }
                    }
                }

                //we check to see if all the armies are set
                bool allArmiesAreSet = _facade.AllTeams
                    .All(team => team.Id == request.TeamId || team.Troops.Length > 0);

                // allArmiesAreSet was computed before this team's troops are written, so the
                // requesting team is skipped by id. For example, with teams 0 and 1, a join for
                // team 1 while team 0 holds 3 troops yields true.
                var team = _facade.GetTeamState(request.TeamId);
                team.Name = request.Army.ArmyName;
                team.Commander = commander;
                team.Troops = troops;
                // The team's faction is overwritten with the commander's faction, which replaces
                // the value read earlier.
                team.FactionIndex = commander.TeamFactionIndex;
                
                // The flag is broadcast to all clients; the executor below takes no action on it.
                Add(new Response
                {
                    AllArmiesAreSet = allArmiesAreSet,
                }, ResponseProcessType.Broadcast);
            }
        }

        public class Response : ICommandResponse
        {
            public bool AllArmiesAreSet;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {

            }
        }
    }
}
