/*
 * Keeps an end-turn button from ending the turn until the player has been walked through
 * commanders and towns that still have something to do. At the start of each turn, a queue is
 * refilled with the ids of the team's commanders and then its owned map entities. CanEndTurn
 * reports a cycle hint while ids remain. TryEndTurn dequeues ids until one passes its check and
 * selects it, or ends the turn once the queue is empty. A commander passes while unselected,
 * unmoved and not stored in a building. A town or settlement passes while it can level up or, if
 * it has build sites, can build an affordable building on one.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using Fennelia.GameConfig;
using Fennelia.Sound;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Implements IInitializable and IDisposable so the new-turn handler is subscribed in
    /// Initialize and removed in Dispose; the queue stays empty until Initialize runs.
    /// </summary>
    public class AdvancedEndTurnProvider : IEndTurnProvider, IInitializable, System.IDisposable
    {
        /// <summary>
        /// Commander ids and map entity ids share this queue, and TryEndTurn tries each id as a
        /// commander before it looks for a map entity. An id is consumed as soon as it is dequeued,
        /// whether or not anything gets selected.
        /// </summary>
        private readonly Queue<int> _untouchedQueue = new();

        private readonly IClientAdventureFacade _adventureFacade;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ISoundManager _soundManager;
        private readonly ISelectionHandler _selectionHandler;
        private readonly AsyncTaskProcessor _asyncTaskProcessor;
        private readonly BuildMapEntityActionProvider _smallBuildSiteActionProvider;
        private readonly BuildMapEntityActionProvider _mediumBuildSiteActionProvider;
        private readonly BuildMapEntityActionProvider _largeBuildSiteActionProvider;
        private readonly DiContainer _diContainer;
        private readonly IGameConfig _gameConfig;
        private readonly IClientSettings _clientSettings;
        private readonly IMapEntityManifestRetriever _mapEntityManifestRetriever;
        private readonly IBuildingRequirementValidator _buildingRequirementValidator;
        /// <summary>
        /// Every ResearchTypes value, built once here and passed to the manifest retriever for each
        /// building blueprint.
        /// </summary>
        private List<ResearchTypes> _allResearchTypes;

        public AdvancedEndTurnProvider(
            IClientAdventureFacade adventureFacade,
            ILocalizationHandler localizationHandler,
            ISoundManager soundManager,
            ISelectionHandler selectionHandler,
            AsyncTaskProcessor asyncTaskProcessor,
            [Inject(Id = "SmallBuildSiteActionProvider")] BuildMapEntityActionProvider smallBuildSiteActionProvider,
            [Inject(Id = "MediumBuildSiteActionProvider")] BuildMapEntityActionProvider mediumBuildSiteActionProvider,
            [Inject(Id = "LargeBuildSiteActionProvider")] BuildMapEntityActionProvider largeBuildSiteActionProvider,
            DiContainer diContainer,
            IGameConfig gameConfig,
            IClientSettings clientSettings,
            IMapEntityManifestRetriever mapEntityManifestRetriever,
            IBuildingRequirementValidator buildingRequirementValidator)
        {
            _adventureFacade = adventureFacade;
            _localizationHandler = localizationHandler;
            _soundManager = soundManager;
            _selectionHandler = selectionHandler;
            _asyncTaskProcessor = asyncTaskProcessor;
            _smallBuildSiteActionProvider = smallBuildSiteActionProvider;
            _mediumBuildSiteActionProvider = mediumBuildSiteActionProvider;
            _largeBuildSiteActionProvider = largeBuildSiteActionProvider;
            _diContainer = diContainer;
            _gameConfig = gameConfig;
            _clientSettings = clientSettings;
            _mapEntityManifestRetriever = mapEntityManifestRetriever;
            _buildingRequirementValidator = buildingRequirementValidator;
            _allResearchTypes = System.Enum.GetValues(typeof(ResearchTypes)).Cast<ResearchTypes>().ToList();
        }

        public void Initialize()
        {
            // Seeding the queue right after subscribing fills it for the turn already in progress
            // instead of waiting for the next OnNewTurn.
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            HandleNewTurn(_adventureFacade.Teams.LocalTeamInControlId);
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            // The rebuild waits one frame, then uses the first team in the payload's list whose
            // IsAlive is true; the break ignores any later alive team.
            _asyncTaskProcessor.WaitForNextFrame(1).Wait(() =>
            {
                foreach (var team in payload.NewTurn.Teams)
                {
                    if (!team.IsAlive) continue;
                    HandleNewTurn(team.TeamId);
                    break;
                }
            });
        }

        private void HandleNewTurn(int teamId)
        {
            // Clearing drops ids left from the previous turn. Commanders are enqueued first, so
            // commanders 4 and 7 and entities 12 and 15 are visited in the order 4, 7, 12, 15.
            _untouchedQueue.Clear();
            _adventureFacade.Commanders.GetForTeam(teamId, false, false).ForEach(x => _untouchedQueue.Enqueue(x.Id));
            _adventureFacade.MapEntities.GetAllOwnedEntities(teamId)
                .ForEach(x => _untouchedQueue.Enqueue(x.Id));
        }

        /// <summary>
        /// A false result, with an empty message, tells TryEndTurn to skip this commander and move
        /// to the next id.
        /// </summary>
        private bool CheckCommander(ICommanderState commander, out string message)
        {
            message = string.Empty;
            if (_selectionHandler.SelectedCommander == commander) return false;
            if (commander.MovesTaken > 0) return false; //already moved this turn.
            if (commander.IsStoredInBuilding()) return false;
            message = _localizationHandler.GetText("Adventure/AdvancedEndTurnBehaviour/Commander");
            return true;
        }

        /// <summary>
        /// Only towns or settlements that are not selected and not constructing at maximum capacity
        /// can pass. A level-up wins over building and gets the upgrade hint. An entity without an
        /// IHasBuildSitesComponent skips the build-site checks and still returns the build hint.
        /// </summary>
        private bool CheckMapEntity(IMapEntity mapEntity, out string message)
        {
            message = string.Empty;
            if (_selectionHandler.SelectedMapEntity == mapEntity) return false;
            if (!mapEntity.Category.IsTownOrSettlement()) return false;
            if (_adventureFacade.MapEntities.IsConstructingAtMaxCapacity(mapEntity.Id)) return false;

            if (_adventureFacade.Commands.CanLevelUpMapEntity(mapEntity.Id).success)
            {
                message = _localizationHandler.GetText("Adventure/AdvancedEndTurnBehaviour/Settlement/Upgrade");
                return true;
            }

            if (mapEntity.TryGetComponent<IHasBuildSitesComponent>(out var hasBuildSitesComponent))
            {
                if (!hasBuildSitesComponent.HasFreeBuildSites()) return false;

                if (!CanBuildOnBuildSite(mapEntity)) return false;
            }

            message = _localizationHandler.GetText("Adventure/AdvancedEndTurnBehaviour/Settlement/Build");
            return true;
        }

        private bool CanBuildOnBuildSite(IMapEntity mapEntity)
        {
            // The valid sites are grouped by size and one site is kept per size, so two small
            // sites and one large site give two checks. A site whose GetSize() has no value
            // matches no case.
            var uniqueBuildSiteSizes = AdventureHotkeys.GetValidBuildSites(_adventureFacade, mapEntity.Id)
                .GroupBy(buildSite => buildSite.GetSize())
                .Select(buildSiteGroup => buildSiteGroup.First());

            // The actions for all three sizes are fetched for the local team in control before the
            // loop, even when only one size is present.
            var smallActions = _smallBuildSiteActionProvider.GetAllForTeam(_diContainer, _adventureFacade.Teams.LocalTeamInControlId);
            var mediumActions = _mediumBuildSiteActionProvider.GetAllForTeam(_diContainer, _adventureFacade.Teams.LocalTeamInControlId);
            var largeActions = _largeBuildSiteActionProvider.GetAllForTeam(_diContainer, _adventureFacade.Teams.LocalTeamInControlId);
            foreach (var buildSite in uniqueBuildSiteSizes)
            {
                switch (buildSite.GetSize())
                {
                    case BuildSiteSize.Small:
                        if (CanBuild(buildSite.GetSize().Value, smallActions, buildSite.Id))
                        {
                            return true;
                        }
                        break;
                    case BuildSiteSize.Medium:
                        if (CanBuild(buildSite.GetSize().Value, mediumActions, buildSite.Id))
                        {
                            return true;
                        }
                        break;
                    case BuildSiteSize.Large:
                        if (CanBuild(buildSite.GetSize().Value, largeActions, buildSite.Id))
                        {
                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        private bool CanBuild(BuildSiteSize size, IEnumerable<IGameAction> actions, int buildSiteId)
        {
            // Only BuildOnBuildSiteAction entries are examined. The blueprint must be available
            // for the game config and the debug content profile, must carry an IsBuildingComponent
            // blueprint and must match the site size.
            foreach (var action in actions)
            {
                switch (action)
                {
                    case BuildOnBuildSiteAction buildAction:
                        var blueprint = _adventureFacade.MapEntities.GetBlueprint(buildAction.BuildingBlueprintId);
                        if (blueprint.IsAvailable(_gameConfig, _clientSettings.Debug.ContentProfile) &&
                            blueprint.TryGetComponentBlueprint<IsBuildingComponent>(out var isBuildingBlueprint))
                        {
                            if (isBuildingBlueprint.Size != size) continue;

                            var requirements =
                                _mapEntityManifestRetriever.GetAdventureDetailsFromBlueprint(
                                    buildAction.BuildingBlueprintId,
                                    _adventureFacade.Teams.LocalTeamInControl.Resources, _allResearchTypes,
                                    new List<BuildingRequirementBuilding>(), false);
                            // One level detail that passes all three tests is enough. All() is
                            // true on an empty list, so a level with no required buildings or
                            // research needs only its cost. Null team resources count as
                            // affordable.
                            foreach (var levelDetail in requirements.LevelDetails)
                            {
                                var hasRequiredBuildings =
                                    levelDetail.Requirements.Requirements.RequiredBuildings.All(b =>
                                        _buildingRequirementValidator.Validate(b, buildSiteId));
                                var hasRequiredResearch = levelDetail.Requirements.Requirements.RequiredResearch.All(r =>
                                    _buildingRequirementValidator.Validate(r, buildSiteId,
                                        _adventureFacade.Teams.LocalTeamInControlId));
                                var hasCost = _adventureFacade.Teams.LocalTeamInControl.Resources
                                    ?.CanAffordCost(levelDetail.Requirements.Requirements.Cost) ?? true;

                                if (hasRequiredBuildings && hasRequiredResearch && hasCost)
                                {
                                    return true;
                                }
                            }
                        }

                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// While ids are queued, this returns PossibleWithException with the cycle hint, even if
        /// every remaining id would be skipped. With an empty queue it returns Possible, or it
        /// returns the moves-left hint while wielders still have movement.
        /// </summary>
        public EndTurnType CanEndTurn(out string message, bool isReady)
        {
            message = string.Empty;
            if (!_adventureFacade.Teams.IsCurrentLocal) return EndTurnType.NotPossible;

            // This prevents people from ending turn by keyboard and such.
            if (!_adventureFacade.Commands.CanSetReadyToEndTurn(_adventureFacade.Teams.LocalTeamInControlId,
                    isReady))
                return EndTurnType.NotPossible;

            if (_untouchedQueue.Count <= 0)
            {
                if (!SimpleEndTurnProvider.HasWieldersWithMovementLeft(_adventureFacade)) return EndTurnType.Possible;

                message =
                    _localizationHandler.GetText("Adventure/EndTurn/MovesLeftHint").Color(FontManifest.Load()
                        .GetColor(FontColor.HaloYellow));
                return EndTurnType.PossibleWithException;
            }

            message =
                _localizationHandler.GetText("Adventure/EndTurn/CycleNext").Color(FontManifest.Load()
                    .GetColor(FontColor.HaloYellow));
            return EndTurnType.PossibleWithException;
        }

        /// <summary>
        /// This is where we either try to end the turn or cycle the selection to any untouched stuff.
        /// </summary>
        public void TryEndTurn(out string message, bool isReady)
        {
            message = string.Empty;
            // An empty queue is reached directly or as the last step of the recursion below, after
            // every remaining id was skipped.
            if (_untouchedQueue.Count <= 0)
            {
                _soundManager.PostEvent("Adventure_EndTurn");
                _adventureFacade.Commands.SetReadyToEndTurn(_adventureFacade.Teams.LocalTeamInControlId, isReady);
                return;
            }

            // Each skipped id costs one recursive call. For the queue [3, 8], where commander 3
            // has moved and town 8 can level up, 3 is dropped and the recursive call selects 8
            // with the upgrade hint. The next call finds the queue empty and ends the turn.
            int id = _untouchedQueue.Dequeue();
            ICommanderState commander = _adventureFacade.Commanders.Get(id);
            if (commander != null)
            {
                if (CheckCommander(commander, out message))
                {
                    _selectionHandler.Select(commander, SelectionSource.GameLogic);
                    return;
                }

                // A skipped commander moves on to the next queued id without running the map
                // entity lookup below.
                TryEndTurn(out message, isReady);
                return;
            }

            IMapEntity mapEntity = _adventureFacade.MapEntities.Get(id);
            // An id that matches neither a commander nor a map entity is dropped. The call then
            // returns with an empty message, without selecting anything or ending the turn.
            if (mapEntity != null)
            {
                if (CheckMapEntity(mapEntity, out message))
                {
                    _selectionHandler.Select(mapEntity, SelectionSource.GameLogic);
                }
                else
                {
                    TryEndTurn(out message, isReady);
                }
            }
        }
    }
}
