/*
 * Spawns a hostile commander with troops on the first neutral team. The validator rejects a
 * request with no troops or with a non-positive total troop size. It accepts a request only when
 * the server is validating a request that the server itself created. The builder hands every
 * request field to the public static CreateHostileResponse and adds the result with Localize. That
 * method creates the commander, fills in the encounter and battle settings, gives it a permanent
 * EnemyResponse bacteria, and creates one troop for each reference with a positive size. It then
 * bundles them into a SpawnCommanderCommand.Response.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class CreateHostileCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public string EncounterName;
            /// <summary>
            /// These lists start out empty rather than null; the builder calls Select on the
            /// trigger list, which would throw on null.
            /// </summary>
            public List<CommanderTriggerData> TriggerData = new List<CommanderTriggerData>();
            public CommanderReference Commander;
            public TroopReference[] Troops;
            public Vector2Int Position;
            public string BattleMapName;
            public BattleMusic BattleMusic;
            public BattleSurroundingReference BattleSurrounding;
            public ArtworkDirection ArtworkDirection;
            public List<int> AlwaysFightTeams = new List<int>(0);
            public List<int> AlwaysJoinTeams = new List<int>(0);
            public bool DisablesWithdraw;
            public string MapEditorIdentifier = string.Empty;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (request.Troops == null || request.Troops.Length == 0)
                {
                    return Fail();
                }
                
                // A sum test catches lists whose sizes are all zero or negative. For example,
                // [0,-2] sums to -2 and fails. [3,-1] sums to 2 and passes, and the build step
                // later skips the -1 entry.
                if (request.Troops.Sum(x => x.Size) <= 0)
                {
                    return Fail();
                }
                
                // Both flags must be true: the validation must run on the server, and the request
                // must have been created by the server.
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                Add(CreateHostileResponse(this._adventureFacade, request.EncounterName, request.BattleSurrounding, request.Commander, request.Troops, request.Position, request.BattleMapName, request.BattleMusic, request.TriggerData, request.ArtworkDirection, request.AlwaysFightTeams, request.AlwaysJoinTeams, request.DisablesWithdraw, request.MapEditorIdentifier), ResponseProcessType.Localize);
            }
            
            /// <summary>
            /// Because this method is static and takes the facade as a parameter, it can build a
            /// hostile response without going through a Request.
            /// </summary>
            public static Common.Adventure.SpawnCommanderCommand.Response CreateHostileResponse(IServerAdventureFacade adventureFacade, string encounterName, BattleSurroundingReference battleSurrounding, CommanderReference commanderRef, TroopReference[] troopRefs, Vector2Int position, string battleMapName, BattleMusic battleMusic, List<CommanderTriggerData> triggerData, SongsOfConquest.ArtworkDirection artworkDirection, IEnumerable<int> alwaysFightTeams, IEnumerable<int> alwaysJoinTeams, bool disablesWithdraw, string mapEditorIdentifier)
            {
                // First throws an InvalidOperationException when no team is neutral. Both the
                // commander and every troop are assigned to this team.
                var neutralTeam = adventureFacade.Teams.All.First(x => x.GetIsNeutral());
                var commander = adventureFacade.Commanders.Create(neutralTeam.Id, commanderRef) as Common.Gamestate.Commander.CommanderState;

                // This throws if Create returns null or returns something other than a
                // CommanderState.
                if (commander == null)
                {
                    throw new System.NullReferenceException($"Could not create commander {commanderRef.Name} for faction {neutralTeam.FactionIndex}");
                }
                
                commander.EncounterName = encounterName;
                commander.BattleSurrounding = battleSurrounding;
                
                commander.Bacterias.Add(new Bacterias.BacteriaReference(adventureFacade.GenerateUniqueId(), BacteriaTypes.EnemyResponse, new Bacterias.BacteriaDuration(Bacterias.BacteriaDurationType.Permanent, 0), new Bacterias.BacteriaCasterInformation()
                {
                    ScalingLevel = 1
                }, -1, Spells.SpellTargetType.Empty));

                commander.Position = position;

                commander.WantedBattleMap = battleMapName;
                commander.BattleMusic = battleMusic;
                // Each trigger goes through Copy() before it is stored in the commander's array.
                commander.Triggers = triggerData.Select(x => x.Copy()).ToArray();
                
                commander.ArtworkDirection = artworkDirection;
                commander.DisablesWithdraw = disablesWithdraw;
                commander.MapEditorIdentifier = mapEditorIdentifier;
                commander.SetAlwaysFightTeams(alwaysFightTeams);
                commander.SetAlwaysJoinTeams(alwaysJoinTeams);

                // The total size is tested again because callers of this static method can skip
                // the validator. A non-positive total logs a warning and returns null instead of a
                // response.
                if (troopRefs.Sum(x => x.Size) <= 0)
                {
                    UnityEngine.Debug.LogWarning($"Hostile at {position} had no valid troops!");
                    return null;
                }

                var troops = new List<Common.Gamestate.Troop.TroopState>();
                // The formation index counts only the troops that were actually created, so
                // skipped or failed entries leave no gaps. For example, sizes [5,0,4] give
                // formation indices 0 and 1.
                int troopUnitIndex = 0;
                foreach (TroopReference troopRef in troopRefs)
                {
                    if (troopRef.Size <= 0) continue;

                    ITroopState state = adventureFacade.Troops.Create(troopRef);
                    if (state == null)
                    {
                        UnityEngine.Debug.LogWarning($"Was unable to create troop {troopRef.UnitIndex} for faction {troopRef.FactionIndex}");
                        continue;
                    }
                    
                    troops.Add(state as Common.Gamestate.Troop.TroopState);

                    // Each troop is parented to the new commander's id. Its team is set to the
                    // neutral team regardless of what the reference holds.
                    state.SetParent(commander.Id, TroopParentType.Commander);
                    state.TeamId = neutralTeam.Id;
                    state.FormationIndex = troopUnitIndex;
                    troopUnitIndex++;
                }

                var response = new Common.Adventure.SpawnCommanderCommand.Response()
                {
                    commander = commander,
                    troops = troops.ToArray()
                };

                return response;
            }
        }
    }
}
