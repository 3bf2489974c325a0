/*
 * Applies a random event to a team. The validator resolves the event definition from the reference
 * and the current map, requires a recipient for the team and that the definition's requirements
 * are met, and passes only requests both created and validated on the server. The builder resolves
 * the same definition and recipient again and adds a client-cosmetic response identifying the
 * event and recipient. It then turns the event's reward data, and after it the penalty data, into
 * follow-up requests queued in that order. The response executor changes no state.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class RandomEventCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public RandomEventReference EventReference;
            public int TeamId;
            /// <summary>
            /// The same seed is handed to reward generation, penalty generation and the response.
            /// </summary>
            public int EventSeed;

            public Request(RandomEventReference eventReference, int teamId, int eventSeed)
            {
                EventReference = eventReference;
                TeamId = teamId;
                EventSeed = eventSeed;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IRandomEventsManager _randomEventsManager;

            // Logic
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Events are resolved against the current map, so the same reference is looked up
                // per map.
                IRandomEventDefinition eventDefinition = _randomEventsManager.GetEvent(request.EventReference, _adventureFacade.Level.GetMap());
                if (eventDefinition == null)
                {
                    return Fail();
                }

                // The definition itself chooses which owner receives the event for this team; null
                // means nothing can receive it.
                IBacteriaOwner recipient = eventDefinition.GetRecipient(_adventureFacade, request.TeamId);
                if (recipient == null)
                {
                    return Fail();
                }

                if (!eventDefinition.DoesMeetRequirements(_adventureFacade, request.TeamId))
                {
                    return Fail();
                }

                // Both flags must be true, so client-created requests, and any validation run off
                // the server, always fail.
                return new ValidationResult(info.isServerCreatedRequest && info.isValidatingOnServer);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IRandomEventsManager _randomEventsManager;
            [Inject] private IJsonSerializer _jsonSerializer;
            [Inject] private IArmyFactory _armyFactory;
            [Inject] private IArtifactLookup _artifactLookup;
            [Inject] private ISkillLookup _skillLookup;
            [Inject] private Ai.IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

            // Logic
            protected override void Build(Request request, int clientID)
            {
                // Assumes the validator has already found a definition for this reference and map.
                IRandomEventDefinition eventDefinition = _randomEventsManager.GetEvent(request.EventReference, _adventureFacade.Level.GetMap());
                IBacteriaOwner recipient = eventDefinition.GetRecipient(_adventureFacade, request.TeamId);
                // A missing recipient throws here instead of failing quietly, naming the team and
                // the event.
                if (recipient == null)
                {
                    throw new Exception($"Unable to find event recipient for team {request.TeamId} ({eventDefinition.UniqueName})");
                }

                // Added before any reward or penalty request, so it leads the queue.
                Add(new Response(request.EventReference, request.TeamId, request.EventSeed, recipient), ResponseProcessType.ClientCosmetic);

                // Reward
                List<RuntimeRewardDataContainer> rewardData = eventDefinition.Reward.GetRewardData(request.EventSeed, request.TeamId, _aiAdventureDifficultySettings);
                // One reward container can expand into several requests; all are queued in order,
                // tagged with the RandomEvent source and the event's unique name.
                for (int index = 0; index < rewardData.Count; index++)
                {
                    IEnumerable<ICommandRequest> rewardRequests = RuntimeRewardUtilities.GetRequestForReward(RewardSource.RandomEvent, rewardData[index], recipient,
                        _jsonSerializer, _armyFactory, _adventureFacade, _artifactLookup, _skillLookup, eventDefinition.UniqueName);

                    foreach (var reward in rewardRequests)
                    {
                        Add(reward);
                    }
                }

                // Penalty
                List<RuntimePenaltyDataContainer> penaltyData = eventDefinition.Penalty.GetPenaltyData(request.EventSeed);
                // Penalty data is built from the seed alone, without the team or difficulty
                // settings that reward data uses, and is queued after every reward.
                for (int index = 0; index < penaltyData.Count; index++)
                {
                    IEnumerable<ICommandRequest> penaltyRequests = penaltyData[index].GetRequestForPenalty(recipient, _jsonSerializer, _adventureFacade, _armyFactory);

                    foreach (var penalty in penaltyRequests)
                    {
                        Add(penalty);
                    }
                }
            }
        }

        public class Response : ICommandResponse
        {
            /// <summary>
            /// The first three fields are copied straight from the request.
            /// </summary>
            public RandomEventReference EventReference;
            public int TeamId;
            public int EventSeed;

            // Title Info
            public ushort EventDefinitionId;
            public int FactionIndex;
            public int RecipientId;
            public string RecipientTypeName;

            public Response(RandomEventReference eventReference, int teamId, int eventSeed, IBacteriaOwner recipient)
            {
                EventReference = eventReference;
                TeamId = teamId;
                EventSeed = eventSeed;
                // The recipient is stored as its id plus the assembly-qualified name of its
                // runtime type, not as the object itself.
                RecipientId = recipient.Id;
                RecipientTypeName = recipient.GetType().AssemblyQualifiedName;
            }
        }

        /// <summary>
        /// Nothing is applied here; the queued reward and penalty requests change the state.
        /// </summary>
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            // Logic
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
