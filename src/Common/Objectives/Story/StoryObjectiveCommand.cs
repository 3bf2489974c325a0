/*
 * A networked command that adds, removes or updates one team's story objective.
 * Request.CreateFromTriggerData turns story trigger data into a TeamObjective. RequestValidator
 * checks the requested change against the objectives the manager already holds. ResponseBuilder
 * sends a Response only to the client of the team that owns the objective. ResponseExecutor then
 * applies the change to that client's objective manager. Validation passes only for requests the
 * server created and is validating itself.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Objectives.Story
{
    public class StoryObjectiveCommand : ICommandContainer
    {
       public enum StoryObjectiveCommandType
        {
            Add,
            Remove,
            Update
        }

        public class Request : ICommandRequest
        {
            public StoryObjectiveCommandType Type;
            public TeamObjective Objective;

            /// <summary>
            /// Each trigger type sets a progress type and a value range. A Simple trigger becomes 1
            /// of 1 when Complete is true and 0 of 1 otherwise. Numbers and Percentage triggers
            /// copy the trigger's current and maximum values. Any other type throws.
            /// </summary>
            public static Request CreateFromTriggerData(int teamId, StoryObjectiveTriggerData triggerData)
            {
                ObjectiveProgressType type;
                int currentValue, maxValue;


                switch (triggerData.Type)
                {
                    case StoryObjectiveTriggerDataType.Simple:
                        type = ObjectiveProgressType.None;
                        currentValue = triggerData.Complete ? 1 : 0;
                        maxValue = 1;
                        break;
                    case StoryObjectiveTriggerDataType.Numbers:
                        type = ObjectiveProgressType.Numbers;
                        currentValue = triggerData.CurrentValue;
                        maxValue = triggerData.MaxValue;
                        break;
                    case StoryObjectiveTriggerDataType.Percentage:
                        type = ObjectiveProgressType.Percentage;
                        currentValue = triggerData.CurrentValue;
                        maxValue = triggerData.MaxValue;
                        break;
                    default:
                        throw new NotImplementedException($"Missing implementation for {triggerData.Type}");
                }

                // hasLocation starts false, and location is set only when the trigger supplies
                // one.
                var objective = new Objective()
                {
                    identifier = triggerData.Identifier,
                    name = triggerData.DisplayName,
                    objectiveGroup = triggerData.ObjectiveGroup,
                    optional = triggerData.Optional,
                    showEffects = triggerData.ShowEffects,
                    progressType = type,
                    currentValue = currentValue,
                    maxValue = maxValue,
                    hasLocation = false
                };

                if (triggerData.HasLocation)
                {
                    objective.hasLocation = true;
                    objective.location = triggerData.Location.ToInt2();
                }

                // The trigger's own CommandType decides whether this request adds, removes or
                // updates. The team id ties the objective to one team.
                return new Request()
                {
                    Type = triggerData.CommandType,
                    Objective = new TeamObjective(teamId, objective)
                };
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// Failure codes for duplicate adds and for removing or updating an objective that does
            /// not exist.
            /// </summary>
            public const byte ObjectiveAlreadyExists = 10;
            public const byte NoSuchObjectiveFound = 11;

            [Inject] private IStoryObjectiveManager _manager;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                switch (request.Type)
                {
                    case StoryObjectiveCommandType.Add:
                        // The manager treats two objectives as the same when team id and
                        // identifier match, so an add is refused even if the other fields differ.
                        if (_manager.Has(request.Objective))
                        {
                            return Fail(ObjectiveAlreadyExists);
                        }

                        break;
                    case StoryObjectiveCommandType.Remove:
                    case StoryObjectiveCommandType.Update:
                        if (!_manager.Has(request.Objective))
                        {
                            return Fail(NoSuchObjectiveFound);
                        }

                        break;
                    default:
                        // An unknown command type throws rather than returning a failure code.
                        throw new ArgumentOutOfRangeException($"Missing implementation for {request.Type}");
                }

                // After the existence checks, a request is still accepted only when the server
                // both created it and is validating it. Client-made requests are rejected here.
                return new ValidationResult(info.isServerCreatedRequest && info.isValidatingOnServer);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ITeamManager _teamManager;

            protected override void Build(Request request, int clientID)
            {
                // Looks up which client owns the objective's team. ToClientTeam then delivers the
                // response to that client.
                int client = _teamManager.Get(request.Objective.teamId).Client;
                Add(new Response
                    {
                        Type = request.Type,
                        Objective = request.Objective
                    }
                    , ResponseProcessType.ToClientTeam, client);
            }
        }

        public class Response : ICommandResponse
        {
            public StoryObjectiveCommandType Type;
            public TeamObjective Objective;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private IStoryObjectiveManager _manager;

            /// <summary>
            /// Applies the already validated change to the local manager, so the Add, Remove and
            /// Update cases rely on the existence checks made in RequestValidator.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info)
            {
                switch (response.Type)
                {
                    case StoryObjectiveCommandType.Add:
                        _manager.Add(response.Objective);
                        break;
                    case StoryObjectiveCommandType.Remove:
                        _manager.Remove(response.Objective);
                        break;
                    case StoryObjectiveCommandType.Update:
                        _manager.Update(response.Objective);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException($"Missing implementation for {response.Type}");
                }
            }
        }
    }
}
