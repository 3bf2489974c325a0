/*
 * Base class for the controller's input modules: the gamepad and mouse/keyboard subclasses get the
 * same injected adventure services as the controller, plus a Controller reference. The controller
 * assigns that reference during its Initialize, before it activates either module. It forwards
 * screen presses and each state-machine enter or exit to whichever module is active, so a subclass
 * overrides only the hooks it needs and the rest stay empty. Only one module is active at a time,
 * and SetActive switches between them when the input mode changes.
 */
using UnityEngine;
using Zenject;
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Pathfinding;
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Utilities;
using Fog;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using IState = Fennelia.Utilities.IState;

namespace SongsOfConquest.Client.Adventure
{
    public partial class HumanAdventureController
    {
        public abstract class AbstractInputModule
        {
            [Inject] protected readonly IClientAdventureFacade _facade;
            [Inject] protected readonly IInputManager _inputManager;
            [Inject] protected readonly ICameraLookup _camera;
            [Inject] protected readonly ICameraController _cameraController;
            [Inject] protected readonly IAdventureCursorManager _cursorManager;
            [Inject] protected readonly IAdventureGridManager _gridManager;
            [Inject] protected readonly ISoundManager _soundManager;
            [Inject] protected readonly ICartographyConverter _converter;
            [Inject] protected readonly IAdventureHighlightManager _highlightManager;
            [Inject] protected readonly IAdventurePathManager _pathManager;
            [Inject] protected readonly IFogRenderer _fogRenderer;
            [Inject] protected readonly ISelectionHandler _selectionHandler;
            [Inject] protected readonly ITutorialManager _tutorialManager;
            [Inject] protected readonly IGame _game;

            /// <summary>
            /// Set by HumanAdventureController.Initialize before the first SetActive(true); modules
            /// read and write the controller's destination tile, reason and next state through this
            /// facade.
            /// </summary>
            public IHumanAdventureControllerFacade Controller { get; set; }
            /// <summary>
            /// Called with false on the outgoing module before true on the incoming one, and with
            /// false when the controller is disposed.
            /// </summary>
            public abstract void SetActive(bool active);
            /// <summary>
            /// Runs each frame just before the controller's state machine updates, and only while a
            /// local team is in control.
            /// </summary>
            public abstract void OnTick();
            public abstract Vector2 GetCurrentMapPoint();

            [Inject]
            protected AbstractInputModule()
            {
            }

            public virtual void HandlePrimaryInputStart() { }
            public virtual void HandlePrimaryInputClick() { }
            public virtual void HandleSecondaryInputStart() { }
            public virtual void HandleSecondaryInputEnded() { }
            public virtual void HandleNothingSelectedEnter() { }
            public virtual void HandleSelectedCommanderEnter() { }
            public virtual void HandleSelectedMapEntityEnter() { }
            public virtual void HandleWaitForCommanderToFinishEnter() { }
            public virtual void HandleWaitForCommanderToFinishExit() { }
            public virtual void HandleMenuSystemOpenEnter() { }
            public virtual void HandleWaitingForTurnEnter() { }
            public virtual void HandleMenuSystemOpenExit() { }
        }
	}
}
