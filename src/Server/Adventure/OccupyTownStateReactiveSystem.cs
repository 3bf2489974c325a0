/*
 * Keeps a team's occupation bacterias and registered income in step with the Occupy claim state of
 * map entities. On claim and siege-state responses in adventure mode, leaving Occupy removes the
 * previous owner's reward bacteria and unregisters that owner's income from the entity. Entering
 * Occupy adds a reward bacteria to the new team. Both paths pick the reward from the entity's
 * claimable component by team faction and entity level, so removal looks for the same bacteria
 * type that addition granted. Requests go straight to the command processor rather than into a
 * queue.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using System;
using System.Linq;

namespace SongsOfConquest.Server.Adventure
{
    public class OccupyTownStateReactiveSystem : AbstractReactiveSystem
    {
        private IServerAdventureFacade _adventureFacade;
        private IServerCommandProcessor _commandProcessor;


        public OccupyTownStateReactiveSystem(IServerAdventureFacade adventureFacade, IServerCommandProcessor commandProcessor)
        {
            _adventureFacade = adventureFacade ?? throw new ArgumentNullException(nameof(adventureFacade));
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException(nameof(commandProcessor));
        }

        public override void HandleResponseExecuted(ICommandResponse response)
        {
            // Responses outside adventure mode are ignored entirely.
            if (_adventureFacade.GameMode != SongsOfConquest.Common.Game.GameMode.Adventure)
            {
                return;
            }

            switch (response)
            {
                case Common.Entities.Adventure.ClaimMapEntityCommand.Response claimResponse:
                    // Removal runs before addition, so when an occupied entity passes from one
                    // occupying team to another, the old team loses its bacteria before the new
                    // team gains one.
                    if (claimResponse.PreviousState == MapEntityClaimState.Occupy)
                    {
                        RemoveOccupyBacterias(claimResponse.PreviousOwnerTeamId, claimResponse.MapEntityId);
                    }
                    
                    if (claimResponse.NewState == MapEntityClaimState.Occupy)
                    {
                        AddOccupyBacterias(claimResponse.NewTeamId, claimResponse.MapEntityId);
                    }                    
                    break;
                case Common.Entities.Adventure.ChangeMapEntitySiegeCommand.Response changeSiegeStatusResponse:
                    if (changeSiegeStatusResponse.PreviousState == MapEntityClaimState.Occupy)
                    {
                        // The team to strip is read from the facade's current owner of the entity,
                        // while the team to reward below comes from the response's OwningTeamId.
                        RemoveOccupyBacterias(_adventureFacade.MapEntities.GetOwningTeamId(changeSiegeStatusResponse.MapEntityId), changeSiegeStatusResponse.MapEntityId);
                    }
                    
                    if (changeSiegeStatusResponse.NewState == MapEntityClaimState.Occupy)
                    {
                        AddOccupyBacterias(changeSiegeStatusResponse.OwningTeamId, changeSiegeStatusResponse.MapEntityId);
                    }                    

                    break;

            }


        }

        private void AddOccupyBacterias(int teamId, int mapEntityId)
        {
            var teamState = _adventureFacade.Teams.Get(teamId);

            int factionId = teamState.FactionIndex;
            int level = GetLevelComponent(mapEntityId).Level;

            // The reward depends on the occupying team's faction and the entity's level.
            SerializableBacteriaDef bacteriaToGet = GetClaimableComponent(mapEntityId).GetBacteriaReward(factionId, level);

            // Duration type and length are copied from the reward definition, and the caster
            // scaling level is the team's own level.
            _commandProcessor.ProcessServerRequest(new AddAdventureBacteriaCommand.Request
            (
                stateId: teamState.Id,
                stateType: teamState.GetType(),
                bacteriaType: bacteriaToGet.BacteriaType,
                duration: new BacteriaDuration(bacteriaToGet.DurationType, bacteriaToGet.DurationLength),
                new BacteriaCasterInformation()
                {
                    ScalingLevel = teamState.Level
                },
                null
            ));
        }

        private void RemoveOccupyBacterias(int previousOwnerTeamId, int mapEntityId)
        {
            var previousOwningTeamState = _adventureFacade.Teams.Get(previousOwnerTeamId);
            IClaimableComponent claimableComponent = GetClaimableComponent(mapEntityId);

            int level = GetLevelComponent(mapEntityId).Level;

            // The definition is looked up again from faction and level; it is only used to learn
            // which bacteria type to remove.
            SerializableBacteriaDef bacteriaRef = claimableComponent.GetBacteriaReward(previousOwningTeamState.FactionIndex, level);

            // Only the first bacteria of the matching type is removed, even if the team holds
            // several.
            BacteriaReference bacteria = previousOwningTeamState.Bacterias.FirstOrDefault(b => b.BacteriaType == bacteriaRef.BacteriaType);

            // Income is unregistered whether or not a matching bacteria was found.
            UnregisterIncomeCommand.Request unregisterIncomeCommand = new UnregisterIncomeCommand.Request(previousOwningTeamState.Id, mapEntityId);
            _commandProcessor.ProcessServerRequest(unregisterIncomeCommand);
            if (bacteria != null)
            {
                _commandProcessor.ProcessServerRequest(new RemoveAdventureBacteriaCommand.Request(previousOwningTeamState.Id, previousOwningTeamState.GetType(), bacteria));
            }
        }

        private IClaimableComponent GetClaimableComponent(int mapEntityId)
        {
            // Both helpers fetch the entity and component without null checks, so every caller
            // assumes the entity has claimable and level components.
            return _adventureFacade.MapEntities.Get(mapEntityId).GetComponent<IClaimableComponent>();
        }

        private ILevelComponent GetLevelComponent(int mapEntityId)
        {
            return _adventureFacade.MapEntities.Get(mapEntityId).GetComponent<ILevelComponent>();
        }
    }
}
