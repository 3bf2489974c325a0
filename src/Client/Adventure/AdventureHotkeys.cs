/*
 * Selects build sites on the adventure map, either from a hotkey or through public static helpers.
 * Initialize registers the private hotkey handler with the input manager at the adventure input
 * level. The handler tries to move the selection on to the next of the local team's build sites
 * and opens the build menu when it cannot. Every path gathers the child entities of a town or
 * settlement, keeps those that pass IsValidBuildSite, orders them by position and hands one to the
 * selection handler. The static helpers use no instance state, so other code can call them with
 * its own facade and selection handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Fennelia.Utilities.Extensions;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Adventure specific hotkeys
    /// </summary>
    public class AdventureHotkeys : IInitializable, IDisposable
    {
        private IInputManager _inputManager;
        private IClientAdventureFacade _facade;
        private ISelectionHandler _selectionHandler;
        private IAdventureMenuSystem _adventureMenuSystem;
        
        public AdventureHotkeys(IInputManager inputManager, IClientAdventureFacade facade, ISelectionHandler selectionHandler, IAdventureMenuSystem adventureMenuSystem)
        {
            _inputManager = inputManager;
            _facade = facade;
            _selectionHandler = selectionHandler;
            _adventureMenuSystem = adventureMenuSystem;
        }

        public void Initialize()
        {
            _inputManager.AddInputCallback(InputLevel.AdventureLevel,
                InputActions.Adventure.SelectBuildableBuildSite, TrySelectNextBuildableBuildSite);
        }

        public void Dispose()
        {
            // Passes this instance to the input manager's Unregister, as the counterpart of the
            // callback added in Initialize.
            _inputManager.Unregister(this);
        }


        #region Hotkeys


        private void TrySelectNextBuildableBuildSite()
        {
            // The hotkey is ignored, without opening any menu, unless the adventure input level is
            // current.
            if (_inputManager.CurrentInputLevel != InputLevel.AdventureLevel)
            {
                return;
            }


            if (HumanAdventureController.CanLocalTeamUseHUD(_facade))
            {
                // When no site gets selected, including when the only site is already selected,
                // the build menu opens instead.
                if (!TrySelectNextBuildableBuildSite(_facade, _selectionHandler))
                {
                    _adventureMenuSystem.ShowBuildMenu(-1, false);
                }
            }
            else
            {
                _adventureMenuSystem.ShowBuildMenu(-1, false);
            }
        }

        /// <summary>
        /// Selects the first valid site of the given size in one town or settlement, in
        /// GetBuildSites order, and returns whether one was found. Without HUD access it returns
        /// false and selects nothing.
        /// </summary>
        public static bool TrySelectBuildSiteSizeInTown(IClientAdventureFacade facade, ISelectionHandler selectionHandler, BuildSiteSize size, int townId)
        {
            if (!HumanAdventureController.CanLocalTeamUseHUD(facade))
            {
                return false;
            }

            bool setSelectedInTowns = false;
            var listOfBuildSites = new List<IMapEntity>();

            var buildSites = GetBuildSites(facade, townId);

            listOfBuildSites.AddRange(buildSites.Where(x => x.GetSize() == size));

            if (listOfBuildSites.Count > 0)
            {
                setSelectedInTowns = true;
                selectionHandler.Select(listOfBuildSites.First(), SelectionSource.GameLogic);
            }

            return setSelectedInTowns;
        }

        public static bool TrySelectNextBuildableBuildSite(IClientAdventureFacade facade, ISelectionHandler selectionHandler, int townId = -1)
        {
            if (!HumanAdventureController.CanLocalTeamUseHUD(facade))
            {
                return false;
            }
            bool setSelectionToBuildSite = false;

            var listOfBuildSites = new List<IMapEntity>();

            // A townId of -1 gathers every town and then every settlement owned by the local team
            // in control, concatenated in that order.
            if (townId == -1)
            {
                foreach (var town in facade.MapEntities.GetAllOwnedEntitiesWithinCategory(facade.Teams.LocalTeamInControlId, MapEntityCategory.Town))
                {
                    var buildSites = GetBuildSites(facade, town.Id);
                    listOfBuildSites.AddRange(buildSites);
                }

                foreach (var settlement in facade.MapEntities.GetAllOwnedEntitiesWithinCategory(facade.Teams.LocalTeamInControlId, MapEntityCategory.Settlement))
                {
                    var buildSites = GetBuildSites(facade, settlement.Id);
                    listOfBuildSites.AddRange(buildSites);
                }

                // OrderBy puts false before true, so sites whose parent is not constructing at max
                // capacity come first. The sort is stable, so each group keeps its
                // town-then-settlement and position order.
                var sortedList = listOfBuildSites
                    .OrderBy(x => facade.MapEntities.IsConstructingAtMaxCapacity(facade.MapEntities.GetParentEntity(x.Id).Id))
                    .ToList();
                listOfBuildSites = sortedList.ToList();
            }
            else
            {
                var buildSites = GetBuildSites(facade, townId);
                listOfBuildSites.AddRange(buildSites);
            }

            var currentIndex = -1;

            // IndexOf stays -1 when the selection is not one of these sites, which falls through
            // to selecting the first site.
            if (selectionHandler.SelectedMapEntity != null)
            {
                currentIndex = listOfBuildSites.IndexOf(selectionHandler.SelectedMapEntity);
            }

            // Found selected, select next in list
            if (currentIndex != -1)
            {
                var newIndex = currentIndex + 1;
                    
                // Wraps around: with three sites and the third one selected, newIndex 3 becomes 0.
                if (newIndex >= listOfBuildSites.Count)
                {
                    newIndex = 0;
                }
                
                // With a single site that is already selected, the wrap returns the same index, so
                // nothing is reselected and false is returned.
                if (newIndex != currentIndex)
                {
                    setSelectionToBuildSite = true;
                    selectionHandler.Select(listOfBuildSites[newIndex], SelectionSource.GameLogic);
                }
            }
            // No current found, select first build site if possible
            else if (listOfBuildSites.Count > 0)
            {
                setSelectionToBuildSite = true;
                selectionHandler.Select(listOfBuildSites.First(), SelectionSource.GameLogic);
            }

            return setSelectionToBuildSite;
        }

        /// <summary>
        /// Orders by row y, then column x, with Id breaking ties, so a site at (5,1) comes before
        /// one at (0,2).
        /// </summary>
        private static IOrderedEnumerable<IMapEntity> GetBuildSites(IClientAdventureFacade facade, int id)
        {
            return GetValidBuildSites(facade, id)
                .OrderBy(x => x.Position.y)
                .ThenBy(x => x.Position.x)
                .ThenBy(x => x.Id);

        }


        public static bool HasValidBuildSite(IClientAdventureFacade facade, int townOrSettlementId)
        {
            return GetValidBuildSites(facade, townOrSettlementId).Any();
        }

        public static IEnumerable<IMapEntity> GetValidBuildSites(IClientAdventureFacade facade, int townOrSettlementId)
        {
            return facade.MapEntities.GetChildEntities(townOrSettlementId).Where(IsValidBuildSite);
        }

        /// <summary>
        /// A site is valid only if it is enabled, has a build-site component and has no
        /// construction under way on it.
        /// </summary>
        public static bool IsValidBuildSite(IMapEntity mapEntity)
        {
            return mapEntity.IsEnabled &&
                   mapEntity.TryGetComponent(out IIsBuildSiteComponent isBuildSiteComponent) &&
                   !isBuildSiteComponent.IsCurrentlyConstructing;
        }
        
        #endregion
    }
}
