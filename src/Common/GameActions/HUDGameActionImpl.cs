/*
 * Defines a HUD button action whose behaviour depends on its HUDActionType, a ScriptableObject
 * provider that builds these actions from serialized per-button settings, and two tooltip details
 * types. The provider resolves shared services from the Zenject container and filters its settings
 * list for the given commander or map entity. It then passes those services into each
 * ClientHUDGameAction. The action checks availability against the live adventure facade and
 * selection. On Execute it only raises the matching delegate on the shared IHUDActionSignals, so
 * whatever UI code assigned that delegate does the work.
 */
using Fennelia.Pathfinding;
using Fennelia.Sound;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions
{
    public class ClientHUDGameAction : AbstractGameAction
    {
        /// <summary>
        /// These overrides replace the base defaults with the values given at construction, so
        /// confirmation is requested only when the provider's settings enable it.
        /// </summary>
        public override bool RequiresConfirmation => _requiresConfirmation;
        public override string RequiresConfirmationHeaderKey => _requiresConfirmationHeaderKey;
        public override string RequiresConfirmationDescriptionKey => _requiresConfirmationDescriptionKey;

        private readonly IClientAdventureFacade _facade;
        private readonly IInputManager _inputManager;
        private readonly ISoundManager _soundManager;
        private readonly ISelectionHandler _selectionHandler;
        private readonly IHUDActionSignals _actionSignals;
        /// <summary>
        /// Used only by the TogglePurchaseWielder availability check.
        /// </summary>
        private IWielderLookup _wielderLookup;

        private HUDActionType _actionType;
        private Sprite _icon;
        private int _actionHUDIndex;
        private GameActionHighlightEvent _highlightEvent;
        private bool _isToggleButton;
        private bool _requiresConfirmation;
        private string _executionSoundKey;
        /// <summary>
        /// Backing field for IsToggled. It starts false and changes only through the IsToggled
        /// setter.
        /// </summary>
        private bool _isToggled;
        private string _requiresConfirmationHeaderKey;
        private string _requiresConfirmationDescriptionKey;

        /// <summary>
        /// position becomes ActionHUDIndex. selectionHandler is read on every CanExecute call and
        /// by Execute for ChangeSiegeMode and OpenResearchMenu, so those calls need it to be
        /// non-null.
        /// </summary>
        public ClientHUDGameAction(
            IHUDActionSignals actionSignals,
            HUDActionType actionType,
            string executionSoundKey,
            Sprite icon,
            int position,
            GameActionHighlightEvent highlightEvent,
            bool isToggleButton,
            bool requiresConfirmation,
            IClientAdventureFacade facade,
            IInputManager inputManager,
            string requiresConfirmationHeaderKey,
            string requiresConfirmationDescriptionKey,
            ISelectionHandler selectionHandler,
            IWielderLookup wielderLookup
        )
        {
            _actionSignals = actionSignals;

            _actionType = actionType;
            _icon = icon;
            _actionHUDIndex = position;
            _highlightEvent = highlightEvent;
            _executionSoundKey = executionSoundKey;
            _isToggleButton = isToggleButton;
            _requiresConfirmation = requiresConfirmation;
            _facade = facade;
            _inputManager = inputManager;
            _requiresConfirmationHeaderKey = requiresConfirmationHeaderKey;
            _requiresConfirmationDescriptionKey = requiresConfirmationDescriptionKey;
            _selectionHandler = selectionHandler;
            _wielderLookup = wielderLookup;
        }

        /// <summary>
        /// Success is the fallback. Only the three branches below can report Fail, and any other
        /// action type can always be executed.
        /// </summary>
        public override bool CanExecute(out GameActionReason reason)
        {
            var selectedCommander = _selectionHandler.SelectedCommander;

            // With no commander selected, this branch falls through to Success.
            if (_actionType == HUDActionType.MoveToDestination)
            {
                // The path query to the stored destination runs before HasDestination is checked.
                // Only Item1 of its result is used.
                if (selectedCommander != null)
                {
                    (bool, Vector2Int, float, PathNode[]) output
                        = _facade.Level.GetReachablePointInPath(selectedCommander, selectedCommander.Destination.Destination);
                    // The condition reduces to: there is no destination, or Item1 of the path
                    // query is false. Either case fails.
                    if (!selectedCommander.Destination.HasDestination
                        || (selectedCommander.Destination.HasDestination
                            && !output.Item1))
                    {
                        reason = GameActionReason.Fail;
                        return false;
                    }
                }
            }
            else if (_actionType == HUDActionType.DisbandArmy)
            {
                // This fails only when a commander is selected and the command layer refuses to
                // disband it. With no selection the action succeeds.
                if(selectedCommander != null && !_facade.Commands.CanDisbandCommander(selectedCommander.Id))
                {
                    reason = GameActionReason.Fail;
                    return false;
                }
            }
            else if (_actionType == HUDActionType.TogglePurchaseWielder)
            {
                // Availability is judged for the local team in control, not for the selected
                // commander's team.
                var team = _facade.Teams.LocalTeamInControl;

                // Dead commanders of that team that are not banned. The query is lazy and is only
                // evaluated by Any() below.
                var defeatedCommanders = _facade.Commanders.GetForTeam(team.Id, true, true)
                    .Where(x => !x.IsAlive && !_facade.Teams.IsBanned(team.Id, x.Reference));

                // Each faction wielder definition becomes its banned flag, and only the false
                // flags are kept. Count() therefore gives the number of unbanned definitions; for
                // example, four definitions with one banned gives 3.
                var availableCommanders = _wielderLookup.GetByFaction(team.FactionIndex)
                                                                   .ToArray()
                                                                   .Select(commanderDefinition => _facade.Teams.IsBanned(team.Id, new CommanderReference(commanderDefinition)))
                                                                   .Where(isBanned => !isBanned);

                
                // Any dead, unbanned commander makes the action available. Otherwise it fails only
                // when the faction has no unbanned definition, and in every other case it falls
                // through to Success.
                if(defeatedCommanders.Any())
                {
                    reason = GameActionReason.Success;
                    return true;
                }
                else if (availableCommanders.Count() == 0)
                {
                    reason = GameActionReason.Fail;
                    return false;
                }

            }

            reason = GameActionReason.Success;
            return true;
        }

        public override Sprite Icon => _icon;

        /// <summary>
        /// Does no work itself. Each handled type raises its delegate on the shared signals object,
        /// and unlisted types do nothing.
        /// </summary>
        public override void Execute()
        {
            switch (_actionType)
            {
                case HUDActionType.PurchaseTroopsToBuilding:
                    _actionSignals.OnManageDefence.SafeInvoke();
                    break;
                case HUDActionType.ChangeSiegeMode:
                    _actionSignals.OnToggleRazeOccupy.SafeInvoke(_selectionHandler.SelectedMapEntity);
                    break;
                case HUDActionType.DisbandArmy:
                    _actionSignals.OnDisbandArmy.SafeInvoke();
                    break;
                case HUDActionType.OpenMarketplace:
                    _actionSignals.OnOpenMarketplace.SafeInvoke();
                    break;
                case HUDActionType.OpenResearchMenu:
                    // Expects a selected map entity, whose Id is what the research menu handler
                    // receives.
                    var mapEntityId = _selectionHandler.SelectedMapEntity.Id;
                    _actionSignals.OnOpenResearchMenu.SafeInvoke(mapEntityId);
                    break;
                case HUDActionType.MoveToDestination:
                    _actionSignals.OnMoveToDestination.SafeInvoke();
                    break;
                case HUDActionType.TogglePurchaseWielder:
                    _actionSignals.OnTogglePurchaseWielder.SafeInvoke();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// MoveToDestination gets its own details carrying the name of the mapped input button.
        /// Every other type gets the generic text keyed by the type name.
        /// </summary>
        public override IDetails GetDetails()
        {
            if(_actionType == HUDActionType.MoveToDestination)
            {
                // With no input manager the null-conditional call leaves InputKey null.
                return new CommanderDestinationDetails
                {
                    InputKey = _inputManager?.GetMappedButtonName(InputActions.Adventure.MoveToDestination, false)
                };
            }

            return new ClientHUDGameActionDetails
            {
                ActionType = _actionType
            };
        }

        public override string ExecutionSoundKey => _executionSoundKey;
        public override int ActionHUDIndex => _actionHUDIndex;
        public override GameActionHighlightEvent HighlightEvent => _highlightEvent;
        public override bool IsToggleAction => _isToggleButton;
        /// <summary>
        /// The text includes the action type, e.g. ClientHUDGameAction(OpenMarketplace).
        /// </summary>
        public override string ToString()
        {
            return $"ClientHUDGameAction({_actionType})";
        }
        public override bool IsToggled { get => _isToggled; set => _isToggled = value; }
        public override HUDActionType ActionType => _actionType;
    }

    /// <summary>
    /// Tooltip used for every HUD action type except MoveToDestination.
    /// </summary>
    public class ClientHUDGameActionDetails : IDetails
    {
        public HUDActionType ActionType;
        public DetailsFrame Frame => DetailsFrame.Incremental;
        public bool IsSecondary { get; set; }
        public void Draw(IDetailsDrawer drawer, Localization.ILocalizationHandler loc)
        {
            // The localization key is built from the enum name. For example, OpenMarketplace gives
            // GameActions/Adventure/HUDActionOpenMarketplace, so renaming an enum member needs a
            // matching text entry.
            drawer.AddText(loc.GetText("GameActions/Adventure/HUDAction" + ActionType.ToString()),
                FontType.Super24, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.White);
        }
    }

    /// <summary>
    /// Serialized asset listing HUD buttons. Each ActionSettings entry becomes at most one action
    /// per query, and entries that pass the filters keep their list order in the returned array.
    /// </summary>
    [CreateAssetMenu(fileName = "ClientHUDGameActionProvider",
        menuName = "Commanders/GameActions/Commanders/Client HUD game action provider")]
    public class ClientHUDGameActionProvider : AbstractActionProvider
    {
        [System.Serializable]
        public class ActionSettings
        {
            public HUDActionType ActionType;
            public Sprite Icon;
            public string SoundKey;
            /// <summary>
            /// Becomes the action's ActionHUDIndex, and is -1 when the asset leaves it unset.
            /// </summary>
            public int ActionHUDPosition = -1;
            public GameActionHighlightEvent HighlightEvent;
            public bool IsToggleButton;
            public bool RequiresConfirmation;

            public string ConfirmHeaderKey;
            public string ConfirmDescriptionKey;
            /// <summary>
            /// Read only by GetMapEntityActions. When false, the entry is skipped for pillaged map
            /// entities.
            /// </summary>
            public bool AllowedWhenPillaged;
            /// <summary>
            /// Checked only by GetCommanderActions, against the debug content profile. It defaults
            /// to All.
            /// </summary>
            public Fennelia.Utilities.ContentProfileType ContentProfile = Fennelia.Utilities.ContentProfileType.All;
        }

        [SerializeField]
        private List<ActionSettings> _actionSettings = new();

        public override IGameAction[] GetCommanderActions(DiContainer container, int commanderId)
        {
            var gameActions = new List<IGameAction>();

            // Zenject's Resolve throws when a binding is missing, so this method needs a container
            // with all six client services bound.
            var facade = container.Resolve<IClientAdventureFacade>();
            var actionSignals = container.Resolve<IHUDActionSignals>();
            var clientSettings = container.Resolve<Client.Settings.IClientSettings>();
            var inputManager = container.Resolve<Client.InputManagement.IInputManager>();
            var selectionHandler = container.Resolve<ISelectionHandler>();
            var wielderLookup = container.Resolve<IWielderLookup>();

            foreach (var settings in _actionSettings)
            {
                // Entries excluded from the current debug content profile are skipped before any
                // commander lookup.
                if(!clientSettings.Debug.ContentProfile.IsIncludedInProfile(settings.ContentProfile))
                {
                    continue;
                }

                // The commander is looked up again for every entry and is used only when the entry
                // is not DisbandArmy.
                var commander = facade.Commanders.Get(commanderId);

                // DisbandArmy is never offered through this path, whatever the asset contains.
                if(settings.ActionType == HUDActionType.DisbandArmy)
                {
                    continue;
                }
                else
                {
                    var team = facade.Teams.Get(commander.TeamId);
                    // HUD actions are withheld from commanders whose team has an AI mode other
                    // than Off. A null team does not block them.
                    if (team != null && team.AiMode != Common.Ai.AiMode.Off)
                    {
                        continue;
                    }
                }

                var action = new ClientHUDGameAction(
                    actionSignals,
                    settings.ActionType,
                    settings.SoundKey,
                    settings.Icon,
                    settings.ActionHUDPosition,
                    settings.HighlightEvent,
                    settings.IsToggleButton,
                    settings.RequiresConfirmation,
                    facade,
                    inputManager,
                    settings.ConfirmHeaderKey,
                    settings.ConfirmDescriptionKey,
                    selectionHandler,
                    wielderLookup);
                gameActions.Add(action);
            }

            return gameActions.ToArray();
        }

        public override IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity)
        {
            var gameActions = new List<IGameAction>();

            var adventureFacade = container.Resolve<Common.Gamestate.ICommonAdventureFacade>();
            var wielderLookup = container.Resolve<IWielderLookup>();

            // The signals object and the selection handler are optional here. Without a binding
            // they stay null instead of Resolve throwing.
            IHUDActionSignals actionSignals = null;
            var inputManager = container.Resolve<IInputManager>();
            if (container.HasBinding<IHUDActionSignals>())
            {
                actionSignals = container.Resolve<IHUDActionSignals>();
            }

            ISelectionHandler selectionHandler = null;
            if (container.HasBinding<ISelectionHandler>())
            {
                selectionHandler = container.Resolve<ISelectionHandler>();
            }

            foreach (var settings in _actionSettings)
            {   
                // The pillage check comes first: entries not allowed when pillaged are dropped for
                // a pillaged entity.
                if (!settings.AllowedWhenPillaged && mapEntity.GetIsPillaged())
                {
                    // it's pillaged and it's not allowed when pillaged
                    continue;
                }
                else if (settings.ActionType == HUDActionType.PurchaseTroopsToBuilding
                         && !mapEntity.HasComponent<ITroopStorageComponent>())
                {
                    // PurchaseTroopsToBuilding is kept only for entities that have an
                    // ITroopStorageComponent.
                    continue;
                }

                // The owning team is looked up again for each entry. The same AI rule as for
                // commanders applies.
                var team = adventureFacade.Teams.Get(adventureFacade.MapEntities.GetOwningTeamId(mapEntity.Id));
                if (team != null && team.AiMode != Common.Ai.AiMode.Off)
                {
                    continue;
                }

                // Every Execute path reads the signals object, so no action is built without it.
                // With no binding the result is an empty array.
                if (actionSignals == null)
                {
                    continue;
                }

                // Resolved inside the loop, and only after the filters above. Unlike the signals
                // object, this facade is resolved without a binding check.
                var clientAdventureFacade = container.Resolve<IClientAdventureFacade>();

                var action = new ClientHUDGameAction(
                    actionSignals,
                    settings.ActionType,
                    settings.SoundKey,
                    settings.Icon,
                    settings.ActionHUDPosition,
                    settings.HighlightEvent,
                    settings.IsToggleButton,
                    settings.RequiresConfirmation,
                    clientAdventureFacade,
                    inputManager,
                    settings.ConfirmHeaderKey,
                    settings.ConfirmDescriptionKey,
                    selectionHandler,
                    wielderLookup);
                gameActions.Add(action);
            }

            return gameActions.ToArray();
        }
    }

    /// <summary>
    /// Tooltip for MoveToDestination. It carries the display name of the mapped button.
    /// </summary>
    public class CommanderDestinationDetails : IDetails
    {
        public string InputKey;

        public DetailsFrame Frame => DetailsFrame.Incremental;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, Localization.ILocalizationHandler loc)
        {
            // InputKey goes to the localization lookup as an argument and may be null when no
            // input manager was available.
            drawer.AddText(loc.GetText("GameActions/Adventure/HUDActionMoveToDestination", InputKey),
                FontType.Super24, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.White);
        }
    }
}
