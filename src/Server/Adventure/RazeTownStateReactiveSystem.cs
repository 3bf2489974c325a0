/*
 * Advances the razing of towns and settlements at the start of each adventure turn. When an
 * end-of-turn response arrives in adventure mode, each alive, non-neutral team in the new turn has
 * its owned towns and settlements checked. Each one whose claim state is Raze loses a configured
 * number of buildings, cheapest by gold first. Each removed building is shown as destroyed and
 * sold at its raze percentage. Once no building children remain, the town itself is destroyed and
 * replaced with the entity the conversion table gives for the chosen faction, and a raze-completed
 * request is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;

namespace SongsOfConquest.Server.Adventure
{
    public class RazeTownStateReactiveSystem : AbstractReactiveSystem
    {
        private IServerAdventureFacade _adventureFacade;
        private IServerCommandProcessor _commandProcessor;
        private IGameConfig _config;
        private IConvertTownTable _convertTownTable;

        /// <summary>
        /// Every dependency is required, so a null argument throws ArgumentNullException at
        /// construction rather than failing later during a turn.
        /// </summary>
        public RazeTownStateReactiveSystem(IServerAdventureFacade adventureFacade, IServerCommandProcessor commandProcessor, IGameConfig gameSettings, IConvertTownTable convertTownTable)
        {
            _adventureFacade = adventureFacade ?? throw new ArgumentNullException(nameof(adventureFacade));
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException(nameof(commandProcessor));
            _config = gameSettings ?? throw new ArgumentNullException(nameof(gameSettings));
            _convertTownTable = convertTownTable ?? throw new ArgumentNullException(nameof(convertTownTable));
        }

        public override void HandleResponseExecuted(ICommandResponse r)
        {
            // Responses outside adventure mode are ignored, so razing advances only on adventure
            // turns.
            if (_adventureFacade.GameMode != GameMode.Adventure)
                return;

            if (r is EndAdventureTurnCommand.Response response)
            {
                // Teams come from the new turn carried in the response. Dead teams and teams the
                // facade reports as neutral are skipped, so their razes do not progress.
                var teams = response.NewTurn.Teams;
                for(int i = 0; i < teams.Count; ++i)
                {
                    var team = teams[i];
                    if (team.IsAlive && !_adventureFacade.Teams.Get(team.TeamId).GetIsNeutral())
                        HandleNewTurn(team.TeamId);
                }
            }
        }

        private void HandleNewTurn(int teamId)
        {
            // The query is materialised with ToArray before the loop, so entities destroyed or
            // created while razing do not change the sequence being walked.
            foreach (var entity in _adventureFacade.MapEntities.GetAllOwnedEntities(teamId).
                Where(x => x.Category == MapEntityCategory.Town || x.Category == MapEntityCategory.Settlement).ToArray())
            {
                var claimable = entity.GetComponent<IClaimableComponent>();
                // Only entities whose claim state is Raze advance; other owned towns and
                // settlements are left alone.
                if (claimable.Status == MapEntityClaimState.Raze)
                    ProgressRazeEntity(entity, teamId);
            }
        }

        private void ProgressRazeEntity(IMapEntity entity, int teamId)
        {
            // The child list is a copy, and each chosen building is removed from it, so the next
            // pass picks the next cheapest rather than the same one.
            var childEnts = _adventureFacade.MapEntities.GetChildEntities(entity.Id).ToList();
            // The limit is read from config on every pass and defaults to 2. With the default and
            // buildings costing 300, 150 and 500 gold, one turn removes the 150 and then the 300.
            // The 500 goes next turn, and the turn after that finds none and rebuilds.
            for (int i = 0; i < _config.GetValue<int>("towns.buildingsRazedPerTurn", 2); ++i)
            {
                var childToDestroy = GetCheapestByGold(childEnts);
                if (childToDestroy != null)
                {
                    childEnts.Remove(childToDestroy);
                    var states = _adventureFacade.MapEntities.AllStates;
                    // Every state at the building's position, not only the building itself, is
                    // switched to the Destroyed view.
                    foreach (var cws in states.Where(x => x.Position == childToDestroy.Position))
                        _commandProcessor.ProcessServerRequest(new MapEntityViewTypeCommand.Request(cws.Id, ViewComponent.ViewType.Destroyed));

                    var razePercentage = childToDestroy.GetComponent<IIsBuildingComponent>().RazePercentage;
                    // The building is sold using its own raze percentage, with the Raze reason.
                    _commandProcessor.ProcessServerRequest(new SellBuildingCommand.Request(childToDestroy.Id, razePercentage, DestroyReason.Raze));
                }
                else
                {
                    // rebuild town
                    _commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(entity.Id, DestroyReason.None));

                    // The faction defaults to the razing team's. A non-negative ForcedFactionIndex
                    // on the attackable component overrides it; a negative value leaves the team's
                    // faction.
                    var factionIndex = _adventureFacade.Teams.Get(teamId).FactionIndex;
                    entity.TryGetComponent(out IAttackableComponent attackableComponent);
                    if (attackableComponent != null && attackableComponent.ForcedFactionIndex >= 0)
                        factionIndex = attackableComponent.ForcedFactionIndex;

                    // The conversion table maps the old blueprint and the chosen faction to the
                    // blueprint id of the replacement.
                    var createRequest = new CreateAdventureMapEntityCommand.Request((ushort)_convertTownTable.Convert((AdventureMapEntities)entity.BlueprintId, factionIndex), entity.Position, -1, teamId);
                    // Stamp flags from the old entity are copied so the replacement is placed
                    // under the same overriding rules. Without stamp data the request keeps its
                    // defaults.
                    var stampData = entity.GetComponentOverridableData<StampComponentOverridableData>();
                    if (stampData != null)
                    {
                        createRequest.AllowOverridingTheme = stampData.AllowOverridingTheme;
                        createRequest.IgnoreOccupiedTiles = stampData.IgnoreOccupiedTiles;
                        createRequest.AllowOverridingType = stampData.AllowOverridingType;
                        createRequest.AllowOverridingWater = stampData.AllowOverridingWater;
                        createRequest.AllowOverridingDecoration = stampData.AllowOverridingDecoration;
                        createRequest.AllowOverridingStandAloneDecoration = stampData.AllowOverridingStandAloneDecoration;
                        createRequest.AllowOverridingEffects = stampData.AllowOverridingEffects;
                        createRequest.AllowOverridingRoad = stampData.AllowOverridingRoad;
                    }

                    // Whenever the old entity had an attackable component, its forced faction is
                    // carried to the new entity, even a negative one.
                    if (attackableComponent != null)
                        createRequest.ForcedFactionIndex = attackableComponent.ForcedFactionIndex;
                    _commandProcessor.ProcessServerRequest(createRequest);

                    // The old owner is sent as -1 when the entity has no claimable component.
                    var oldOwner = -1;
                    if (entity.TryGetComponent(out IClaimableComponent claimableComponent))
                        oldOwner = claimableComponent.OriginalOwnerTeamId; 
                    
                    entity.TryGetCustomNameKey(out var name);
                    _commandProcessor.ProcessServerRequest(new RazeCompletedCommand.Request(teamId, oldOwner, entity.Position, (AdventureMapEntities)entity.BlueprintId, name));
                    // Returning ends the loop: the town entity is gone, so any passes left for
                    // this turn are dropped.
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the child whose building blueprint has the lowest gold cost, or null when no
        /// child has an IsBuildingComponent blueprint. Only a strictly lower cost replaces the
        /// pick, so ties keep the earlier entity: for costs 150, 100, 100 the second entity is
        /// returned.
        /// </summary>
        private IMapEntity GetCheapestByGold(List<IMapEntity> entities)
        {
            IMapEntity child = null;
            int goldCost = int.MaxValue;
            
            foreach (var ent in entities)
            {
                var blueprint = _adventureFacade.MapEntities.GetBlueprint(ent.BlueprintId);
                // Children without a building blueprint are never chosen, so they do not hold back
                // the rebuild.
                if (blueprint.HasComponentBlueprint<IsBuildingComponent>())
                {
                    var comp = blueprint.GetComponentBlueprint<IsBuildingComponent>();
                    var cost = comp.Requirements.Cost.GetAmount(ResourceType.Gold);
                    if (child == null || goldCost > cost)
                    {
                        child = ent;
                        goldCost = cost;
                    }
                }
            }
            return child;
        }
    }
}
