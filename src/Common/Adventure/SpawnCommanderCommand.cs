/*
 * Puts a new commander on the adventure map, either from a spawn point or from an explicit team
 * and tile. Validation accepts only requests the server created and is validating itself. The
 * builder has CreateInFull produce the commander with its artifacts and troops and broadcasts them
 * in one response. It then queues AI behavior setup, artifact equipping when there are artifacts,
 * a trigger at the commander's own tile, and possibly a turn-style resort. On every receiver the
 * executor registers the new states, records purchases and explores around the commander.
 */
using System.Linq;
using SongsOfConquest.Common.Ai;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure.Commands;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class SpawnCommanderCommand : ICommandContainer
    {
        /// <summary>
        /// Only Purchase leaves a trace: the executor logs a WielderPurchase in the current round's
        /// team statistics. FreeSpawn records nothing extra.
        /// </summary>
        public enum SpawnCommanderReason
        {
            Purchase,
            FreeSpawn
        }

        public class Request : ICommandRequest
        {
            public CommanderReference commanderReference;
            public int teamId;
            public Vector2Int position;
            public SpawnCommanderReason reason;
            /// <summary>
            /// Set only through FromSpawnPoint. When it stays null, the builder falls back to
            /// teamId and position.
            /// </summary>
            public Server.CommanderSpawnPoint Spawnpoint;

            public Request(
                CommanderReference commanderReference,
                int teamId,
                Vector2Int position,
                SpawnCommanderReason reason)
            {
                this.commanderReference = commanderReference;
                this.teamId = teamId;
                this.position = position;
                this.reason = reason;
            }

            /// <summary>
            /// Copies the reference, team and tile from the spawn point and also keeps the spawn
            /// point itself, which steers the builder to the spawn-point overload of CreateInFull.
            /// </summary>
            public static Request FromSpawnPoint(Server.CommanderSpawnPoint spawnpoint,
                SpawnCommanderReason reason) =>
                new Request(spawnpoint.CommanderReference, spawnpoint.TeamId, spawnpoint.SpawnPosition, reason)
                {
                    Spawnpoint = spawnpoint
                };
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                
                // Both flags must hold, so any request sent by a client fails, as does any check
                // made outside the server.
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private Server.Gamestate.IServerAdventureFacade _adventureFacade;
            [Inject] private Common.Ai.IAiAdventureDifficultySettings _aiAdventureDifficultySettings;
            [Inject(Id = ContextIdentifier.Adventure)] Server.ITriggerSystem _triggerSystem;

            protected override void Build(Request request, int clientID)
            {
                Server.Gamestate.Facade.CommanderPayload payload;

                // Example: a request from FromSpawnPoint goes to the first branch and passes the
                // spawn point itself. One built with the constructor goes to the second branch
                // with teamId and position. Both pass the AI difficulty settings and false.
                if (request.Spawnpoint != null)
                {
                    payload = _adventureFacade.Commanders.CreateInFull(request.commanderReference,
                        request.Spawnpoint,
                        _aiAdventureDifficultySettings, false);
                }
                else
                {
                    payload = _adventureFacade.Commanders.CreateInFull(request.commanderReference,
                        request.teamId,
                        request.position,
                        _aiAdventureDifficultySettings, false);
                }

                // Artifacts and troops are cast to their concrete state types for sending; Cast
                // throws InvalidCastException if an element is of another type.
                Add(new Response()
                {
                    commander = payload.commander as CommanderState,
                    artifacts = payload.artifacts.Cast<ArtifactState>().ToArray(),
                    troops = payload.troops.Cast<TroopState>().ToArray(),
                    reason = request.reason
                }, ResponseProcessType.ToAll);

                // Hands the AI behaviors produced by CreateInFull to the new commander's id as a
                // separate command.
                Add(new AiSetCommanderBehaviorCommand.Request()
                {
                    CommanderId = payload.commander.Id,
                    Behaviors = payload.aiBehaviors
                });

                // The null-conditional makes a null artifact array compare as false, so both null
                // and empty arrays skip equipping.
                if (payload.artifacts?.Length > 0)
                {
                    Add(new EquipBestArtifactsCommand.Request(payload.commander.Id));
                }

                // Immediately pick up nearby items
                Add(_triggerSystem.CreateTriggerRequest(
                    payload.commander.Id,
                    payload.commander.Position,
                    payload.commander.Position
                ));

                // Same rule as elsewhere: resort only in AdaptiveSimultaneous mode when more than
                // one current team is human.
                if (_adventureFacade.Teams.CurrentTurnStyle == TurnStyle.AdaptiveSimultaneous)
                {
                    if (_adventureFacade.Teams.CurrentTeams.Count(t => t.IsHumanPlayer()) > 1)
                    {
                        Add(new UpdateAndResortTurnStyleCommand.Request(TurnStyle.AdaptiveSimultaneous));
                    }
                }
            }
        }

        public class Response : ICommandResponse
        {
            public CommanderState commander;
            public ArtifactState[] artifacts;
            public TroopState[] troops;
            public SpawnCommanderReason reason;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// The commander is registered before its artifacts and troops. Null artifact or troop
            /// arrays are skipped by the null-conditional calls.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info)
            {
                _adventureFacade.Commanders.Add(response.commander);

                response.artifacts?.ForEach(artifact =>
                {
                    _adventureFacade.Artifacts.Add(artifact);
                });

                response.troops?.ForEach(troop =>
                {
                    _adventureFacade.Troops.Add(troop);
                });

                // Purchases are logged under the round current when the response executes, keyed
                // by the commander's reference and BirthNumber.
                if (response.reason == SpawnCommanderReason.Purchase)
                {
                    _adventureFacade.Teams.Get(response.commander.TeamId).Statistics
                        .GetRoundData(_adventureFacade.Teams.CurrentRound).WielderPurchases
                        .Add(new WielderPurchase(response.commander.Reference, response.commander.BirthNumber));
                }

                // Exploration runs only for a commander that GetIsEmpty reports as not empty, and
                // passes 1f to ExploreCommander.
                if (!response.commander.GetIsEmpty())
                {
                    _adventureFacade.Level.ExploreCommander(response.commander, 1f);
                }
            }
        }
    }
}
