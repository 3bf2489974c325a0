/*
 * Applies a submitted choice on the server. It rebuilds the reward and penalty lists from the
 * interactor's seed, keeps only the first chosen index of each, and drops indices that are out of
 * range. The chosen entries are turned into command requests and processed. Afterwards the entity
 * is either destroyed or has the interaction registered.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerChooseRewardOnInteractComponent : CommonChooseRewardOnInteractComponent, 
        IServerMapEntityComponent
    {
        [Inject]
        private IServerCommandProcessor _commandProcessor;
        
        [Inject] 
        private IJsonSerializer _jsonSerializer;

        [Inject]
        private IArmyFactory _armyFactory;

        [Inject]
        private IArtifactLookup _artifactLookup;

        [Inject]
        private ISkillLookup _skillLookup;

        [Inject]
        private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

        public void HandleInteractResult(int interactorId, IMapEntityResult r)
        {
            var commands = new List<ICommandRequest>();
            // A result of any other type becomes null, so both blocks are skipped, but destroy or
            // register still runs.
            var result = r as ChooseRewardOnInteractResult;
            var comander = AdventureFacade.Commanders.Get(interactorId);
            // This seed has to match the one the client used to show the menu, or the submitted
            // indices would point at different entries.
            var seed = RandomSeed(interactorId, comander.TeamId, OverridableData.RandomSeedType);


            if (result != null && result.ChosenRewards.Length > 0)
            {
                var allRewards = RuntimeRewardUtilities.GetRewardData(Reward,seed,comander.TeamId, _aiAdventureDifficultySettings);

                // Only the first index is used; a negative or out-of-range index is dropped, so
                // ChosenRewards [5] against 3 rewards yields no reward commands.
                var chosenRewards = result.ChosenRewards
                    .Take(1)
                    .Where(t => t >= 0 && t < allRewards.Count)
                    .Select(t => allRewards[t])
                    .ToList();
                foreach (var reward in chosenRewards)
                {
                    commands.AddRange(RuntimeRewardUtilities.GetRequestForReward(RewardSource.Interaction,
                        reward,
                        comander,
                        _jsonSerializer,
                        _armyFactory,
                        AdventureFacade,
                        _artifactLookup,
                        _skillLookup,
                        ""));
                }
            }
            if (result != null && result.ChosenPenalties.Length > 0)
            {
                // As on the client, the penalty list is built from the seed alone, with no team.
                var allPenalties = Penalties.RuntimePenaltyUtilities.GetPenaltyData(Penalty,seed);

                var penaltyCount = allPenalties.Count();
                var chosenPenalties = result.ChosenPenalties
                    .Take(1)
                    .Where(t => t >= 0 && t < penaltyCount)
                    .Select(t => allPenalties[t])
                    .ToList();
                foreach (var penalty in chosenPenalties)
                {
                    commands.AddRange(Penalties.RuntimePenaltyUtilities.GetRequestForPenalty(penalty,comander,_jsonSerializer,AdventureFacade, _armyFactory));
                }
            }

            // Reward commands are processed before penalty commands, and both run before the
            // destroy or register request below.
            foreach (var command in commands)
            {
                _commandProcessor.ProcessServerRequest(command);
            }
            
            // A destroyed entity needs no interaction record; otherwise the visit is registered so
            // the entity stays on the map with the visit recorded.
            if (DestroyOnInteract)
                _commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(Entity.Id, DestroyReason.None));
            else
                _commandProcessor.ProcessServerRequest(
                    new RegisterMapEntityInteractionCommand.Request(interactorId, Entity.Id));
        }

        /// <summary>
        /// Trigger results are ignored by this component.
        /// </summary>
        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
