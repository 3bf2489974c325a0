/*
 * Chooses the commander the client starts with and prepares the map around it. Initialize defers
 * selection until scene loading completes, keeping any existing selection, and immediately
 * registers a terrain update at that commander's position as a loading task; both rely on
 * GetInitialCommander.
 */
using Fennelia.Cartography;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using System.Linq;
using Zenject;


namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// In multiplayer and online games, a selector is needed to select which commander should be loaded/run client side
    /// Currently just a dumb version, to simplify things.
    /// </summary>
    public class DynamicAdventureSelector : IInitializable
    {
        private IClientAdventureFacade _facade;
        private ISceneLoadingWaiter _loadingWaiter;
        private ISelectionHandler _selectionHandler;
        private ICartographyFacade _cartographyFacade;
        
        [Inject]
        public DynamicAdventureSelector(IClientAdventureFacade facade, ISceneLoadingWaiter loadingWaiter, ISelectionHandler selectionHandler, ICartographyFacade cartographyFacade)
        {
            _facade = facade;
            _loadingWaiter = loadingWaiter;
            _selectionHandler = selectionHandler;
            _cartographyFacade = cartographyFacade;
        }
        
        public void Initialize()
        {
            // Runs after loading; the null check keeps a selection made in the meantime instead of
            // overriding it.
            _loadingWaiter.Wait(() =>
            {
                if (_selectionHandler.SelectedCommander == null)
                {
                    var selection = GetInitialCommander();

                    if (selection != null)
                        _selectionHandler.Select(selection, SelectionSource.GameLogic);
                }
            });

            // Evaluated at initialization, so terrain is generated around the commander known now,
            // which may differ from one selected later.
            var toSelect = GetInitialCommander();
            if (toSelect != null)
                _loadingWaiter.WaitFor(_cartographyFacade.ForceUpdate(toSelect.Position.ToInt2(), 3), "Generating initial terrain");
        }

        private ICommanderState GetInitialCommander()
        {
            var r = _selectionHandler.SelectedCommander;
            if (r == null)
            {
                // Returning null here makes both callers skip selection and terrain generation.
                if (_facade.Teams.LocalTeamInControl == null)
                    return null;
                
                // Takes the team's first commander; a team with no commanders yields null.
                r = _facade.Commanders.GetForTeam(_facade.Teams.LocalTeamInControlId).FirstOrDefault();
            }

            return r;
        }
    }

    
}
