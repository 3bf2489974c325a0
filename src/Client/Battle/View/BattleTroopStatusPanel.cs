/*
 * Draws a screen-space status panel over one battle troop and keeps it in step with battle events.
 * It shows the troop's size, a health bar, buff and nerf indicators, the icon of an ability
 * running on the troop, and the button that uses the current troop's ability. The nested Pool
 * calls Initialize on spawn and Dispose on despawn. Initialize subscribes to battle commands, HUD
 * signals, input and canvas rendering, and Dispose removes those handlers. Many events funnel into
 * RefreshAbilityButton, which decides whether the ability button is shown. Activating the ability
 * either uses it at once or starts hex targeting through the HUD signals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;
using UnityEngine.UI;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;
using Zenject;

namespace SongsOfConquest.Client.Battle.View
{
    /// <summary>
    /// Every handler added in Initialize has a matching removal in Dispose. A handler added to only
    /// one of them leaves a pooled panel reacting to a troop it no longer shows.
    /// </summary>
    public class BattleTroopStatusPanel : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// Shows the troop size with the "n0" format (group separators, no decimals). It is
        /// refreshed on Initialize, on each new turn and when this troop takes damage.
        /// </summary>
        [SerializeField] private UITextMesh _sizeText;

        /// <summary>
        /// The group's alpha is the panel's show/hide switch: 0 after death, battle result or Hide,
        /// and 1 on Initialize or Show. Its localPosition is lerped each frame toward the
        /// close-troop offset.
        /// </summary>
        [SerializeField] private CanvasGroup _group = null;
        /// <summary>
        /// Its width times its horizontal scale widens the sideways shift in GetCloseTroopOffset.
        /// </summary>
        [SerializeField] private RectTransform _container = null;
        /// <summary>
        /// Set to current health divided by max health, clamped to 0..1, on every canvas render.
        /// </summary>
        [SerializeField] private Image _healthFill = null;
        
        /// <summary>
        /// Each indicator is active only while at least one qualifying bacteria falls in its set in
        /// UpdateBuffsAndNerfs. Its details then list those bacterias.
        /// </summary>
        [SerializeField] private UIImage _buffIcon = null;
        [SerializeField] private UIImage _nerfIcon = null;

        [Header("Ability")]
        [SerializeField] private UIImage _troopAbilityIcon = null;
        /// <summary>
        /// A new copy is instantiated above the troop's head whenever this troop begins an ability,
        /// or makes a reactive attack while an ability is active.
        /// </summary>
        [SerializeField] private TroopAbilityNotification _abilityNotificationPrefab = null;
        /// <summary>
        /// Visible only while this panel's troop is the local, non-AI current troop and
        /// RefreshAbilityButton allows it.
        /// </summary>
        [SerializeField] private UIButton _abilityButton = null;
        /// <summary>
        /// Turned on only when targeting starts from this panel, and turned off again by
        /// RefreshAbilityButton and HandleEndAbilityTargeting.
        /// </summary>
        [SerializeField] private UIButton _cancelAbilityButton = null;

        /// <summary>
        /// Injected by Zenject. Initialize subscribes to the effects manager, HUD signals and input
        /// manager, and Dispose must remove those handlers.
        /// </summary>
        [Inject] private ISpecialEffectsManager _effectsManager;
        [Inject] private ITroopAbilityManifest _abilityManifest;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IClientSettings _clientSettings;
        [Inject] private IBacteriaLookup _bacteriaLookup;
        [Inject] private ITroopAbilityUtility _abilityUtility;
        [Inject] private IBattleHudSignals _hudSignals;
        [Inject] private InputManagement.IInputManager _inputManager;
        [Inject] private Fennelia.Sound.ISoundManager _soundManager;

        /// <summary>
        /// Set on every spawn by Initialize. Dispose clears the first three, so any handler running
        /// after Dispose would dereference null.
        /// </summary>
        private IBattleTroopState _troopState;
        private IClientBattleFacade _battleFacade;
        private IBattleTroopView _viewLookup;
        private Utilities.ICameraLookup _cameraLookup;

        private IFactionLookup _factionLookup;
        /// <summary>
        /// The definition of the ability activated on this troop, or null. While it is set,
        /// reactive attacks by this troop show an ability notification.
        /// </summary>
        private ITroopAbilityDefinition _currentAbility;
        /// <summary>
        /// Set when any troop begins an ability and cleared at the next new turn. While it is true,
        /// the ability button stays hidden.
        /// </summary>
        private bool _abilityInProgress;
        /// <summary>
        /// True between the begin and end ability-targeting signals. While true, ReregisterInput
        /// keeps the hotkey at global priority.
        /// </summary>
        private bool _isTargetingWithAbility;

        /// <summary>
        /// A selection proxy on the ability button that reports controller cancel and deselect to
        /// this panel.
        /// </summary>
        private UISelectionProxy _gamepadSelectionProxy;

        /// <summary>
        /// Added to the close-troop offset to give the target local position of the group.
        /// </summary>
        [SerializeField] private Vector3 _offset = Vector3.zero;
        /// <summary>
        /// Per-axis multipliers applied to the direction returned for nearby troops in
        /// GetCloseTroopOffset.
        /// </summary>
        [SerializeField] private Vector2 _blockingTroopOffset = Vector2.zero;
        /// <summary>
        /// Multiplied by Time.deltaTime to give the lerp factor. For example, 20 at 60 fps moves
        /// the group about a third of the way to its target each frame.
        /// </summary>
        [SerializeField] private float _lerpSpeed = 20f;

        /// <summary>
        /// Pixels above the head node at a screen height of 2160, scaled to the actual screen
        /// height before use.
        /// </summary>
        [SerializeField] private float _abilityNotificationOffset = 50f;

        /// <summary>
        /// The last state received from the HUD. In controller mode the ability button shows only
        /// while this state is Abilities.
        /// </summary>
        private BattleHUDGamepadSelectionState _currentGamepadSelectionState;

        /// <summary>
        /// Zenject memory pool whose spawn arguments are passed straight to Initialize.
        /// </summary>
        public class Pool : MonoMemoryPool<IBattleTroopState, IClientBattleFacade, IBattleTroopView, Utilities.ICameraLookup, BattleTroopStatusPanel>
        {
            protected override void Reinitialize(IBattleTroopState battleStack, IClientBattleFacade battleFacade, IBattleTroopView definition, Utilities.ICameraLookup cameraLookup,
                BattleTroopStatusPanel stackViewStatus)
            {
                // Initialize runs before the base call so the panel is wired to its new troop
                // before it is reused.
                stackViewStatus.Initialize(battleStack, battleFacade, definition, cameraLookup);
                base.Reinitialize(battleStack, battleFacade, definition, cameraLookup, stackViewStatus);
            }

            protected override void OnDespawned(BattleTroopStatusPanel stackViewStatus)
            {
                // Dispose unhooks every event before the panel goes back to the pool, so an idle
                // panel gets no callbacks.
                stackViewStatus.Dispose();
                base.OnDespawned(stackViewStatus);
            }
        }

        /// <summary>
        /// Binds the panel to a troop and subscribes to the events it reacts to. A reused panel may
        /// still be at alpha 0 from its last troop, so alpha is reset first.
        /// </summary>
        public void Initialize(IBattleTroopState troopState, IClientBattleFacade battleFacade, IBattleTroopView viewLookup, Utilities.ICameraLookup cameraLookup)
        {
            _group.alpha = 1f;
            _troopState = troopState;
            _battleFacade = battleFacade;
            _viewLookup = viewLookup;
            _cameraLookup = cameraLookup;

            // The ability icon and both buttons start hidden. Later events decide visibility
            // through RefreshAbilityButton or HandleAbilityActivationBegun.
            _troopAbilityIcon.gameObject.SetActive(false);
            _abilityButton.Active = false;
            _cancelAbilityButton.Active = false;

            _battleFacade.Commands.OnAttack += HandleAttack;
            _battleFacade.Commands.OnDamage += HandleDamage;
            _battleFacade.Commands.OnBacteriaAdded += HandleBacteriaAdded;
            _battleFacade.Commands.OnBacteriaRemoved += HandleBacteriaRemoved;
            
            _battleFacade.Commands.OnTroopAbilityActivationBegun += HandleAbilityActivationBegun;
            _battleFacade.Commands.OnTroopAbilityDeactivated += HandleAbilityDeactivated;
            _battleFacade.Commands.OnTroopStatisticChanged += HandleTroopStatisticChanged;
            // At battle start the button is computed directly, because no turn or move event has
            // fired yet.
            _battleFacade.Commands.OnBeginBattle += RefreshAbilityButton;
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;
            
            _battleFacade.Commands.OnMoved += HandleMoved;
            _battleFacade.Commands.OnBurrowUp += HandleBurrowUp;

            _battleFacade.Commands.OnBattleResult += HandleBattleResult;

            _hudSignals.OnBeginCast += HandleBeginCast;
            _hudSignals.OnControllerCancelCast += HandleCancelCast;
            _hudSignals.OnSpellbookCancelCast += HandleCancelCast;
            _hudSignals.OnSpellEffectComplete += HandleCancelCast;
            _hudSignals.OnBeginAbilityTargeting += HandleBeginAbilityTargeting;
            _hudSignals.OnEndAbilityTargeting += HandleEndAbilityTargeting;
            _hudSignals.OnGamepadSelectionStateUpdated += HandleGamepadSelectionStateUpdated;

            _abilityButton.OnClicked += HandleAbilityButtonClicked;
            _cancelAbilityButton.OnClicked += HandleCancelAbilityButtonClicked;

            _viewLookup.OnViewStateChanged += HandleViewStateChanged;
            // Sets the button's prompt glyph to the UseAbility input binding.
            _abilityButton.SetInputIcon(InputActions.Battle.UseAbility);

            // AddComponentIfMissing means a reused panel keeps one proxy. Its handlers are added
            // here on each spawn and removed in Dispose.
            _gamepadSelectionProxy = _abilityButton.gameObject.AddComponentIfMissing<UISelectionProxy>();
            _gamepadSelectionProxy.OnCancel += HandleAbilityButtonCancel;
            _gamepadSelectionProxy.OnDeselect += HandleAbilityButtonDeselected;

            // Registers the UseAbility hotkey. At this point it is at global level unless the
            // button is already selected under a controller.
            ReregisterInput();

            _inputManager.OnControlsChanged += OnControlsChanged;

            _effectsManager.OnSpecialEffectDamage += HandleSpecialEffectHit;
            // Unity raises willRenderCanvases before every canvas render. HandleRenderCanvas uses
            // it to move the panel and update the health bar once per frame.
            Canvas.willRenderCanvases += HandleRenderCanvas;

            // Sets the indicators for bacterias the troop already has when the panel is spawned.
            UpdateBuffsAndNerfs();

            _sizeText.Text = $"{_troopState.Stats.Size:n0}";
        }

        /// <summary>
        /// Undoes Initialize. It needs _battleFacade and _viewLookup to be set, so it must only
        /// follow an Initialize.
        /// </summary>
        public void Dispose()
        {
            _battleFacade.Commands.OnAttack -= HandleAttack;
            _battleFacade.Commands.OnDamage -= HandleDamage;
            _battleFacade.Commands.OnBacteriaAdded -= HandleBacteriaAdded;
            _battleFacade.Commands.OnBacteriaRemoved -= HandleBacteriaRemoved;

            _battleFacade.Commands.OnTroopAbilityActivationBegun -= HandleAbilityActivationBegun;
            _battleFacade.Commands.OnTroopAbilityDeactivated -= HandleAbilityDeactivated;
            _battleFacade.Commands.OnTroopStatisticChanged -= HandleTroopStatisticChanged;
            _battleFacade.Commands.OnBeginBattle -= RefreshAbilityButton;
            _battleFacade.Commands.OnMoved -= HandleMoved;
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
            
            _battleFacade.Commands.OnBurrowUp -= HandleBurrowUp;
            
            _battleFacade.Commands.OnBattleResult -= HandleBattleResult;
            _viewLookup.OnViewStateChanged -= HandleViewStateChanged;
            _hudSignals.OnBeginCast -= HandleBeginCast;
            _hudSignals.OnSpellbookCancelCast -= HandleCancelCast;
            _hudSignals.OnControllerCancelCast -= HandleCancelCast;
            _hudSignals.OnSpellEffectComplete -= HandleCancelCast;
            _hudSignals.OnBeginAbilityTargeting -= HandleBeginAbilityTargeting;
            _hudSignals.OnEndAbilityTargeting -= HandleEndAbilityTargeting;
            _hudSignals.OnGamepadSelectionStateUpdated -= HandleGamepadSelectionStateUpdated;
            _abilityButton.OnClicked -= HandleAbilityButtonClicked;
            _cancelAbilityButton.OnClicked -= HandleCancelAbilityButtonClicked;

            _inputManager.OnControlsChanged -= OnControlsChanged;
            // Removes the UseAbility callback and any button-poller registration made by
            // ReregisterInput.
            _inputManager.Unregister(this);

            // The proxy is created only in Initialize, so it is null if Dispose runs on a panel
            // that was never initialized.
            if (_gamepadSelectionProxy != null)
            {
                _gamepadSelectionProxy.OnCancel -= HandleAbilityButtonCancel;
                _gamepadSelectionProxy.OnDeselect -= HandleAbilityButtonDeselected;
            }

            _effectsManager.OnSpecialEffectDamage -= HandleSpecialEffectHit;
            Canvas.willRenderCanvases -= HandleRenderCanvas;

            // Clearing these references lets the troop and battle objects go even while the panel
            // sits in the pool.
            _troopState = null;
            _battleFacade = null;
            _viewLookup = null;
        }

        /// <summary>
        /// Stores the controller selection state and recomputes the button, since in controller
        /// mode visibility depends on it.
        /// </summary>
        private void HandleGamepadSelectionStateUpdated(BattleHUDGamepadSelectionState newState)
        {
            _currentGamepadSelectionState = newState;

            RefreshAbilityButton();
        }
        
        /// <summary>
        /// When the control scheme changes while the ability button holds the EventSystem
        /// selection, the selection is cleared.
        /// </summary>
        private void OnControlsChanged()
        {
            var button = _abilityButton.GetSelectable().gameObject;
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == button)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Hides the panel once the battle has a result. Show can bring it back for a living troop.
        /// </summary>
        private void HandleBattleResult(IBattleResult obj)
        {
            _group.alpha = 0f;
        }

        /// <summary>
        /// When this troop surfaces, its ability icon fades out through DisableAbility. The bool
        /// argument is ignored.
        /// </summary>
        private void HandleBurrowUp(IBattleTroopState troopState, bool a)
        {
            if (troopState == _troopState)
            {
                DisableAbility(false);
            }
        }

        /// <summary>
        /// Removes the hotkey callback and adds it again at the right priority. HighestPriority
        /// plus button polling is used only in controller mode, when the ability button is
        /// selected, no ability targeting is running, and the call does not come from a deselect;
        /// otherwise the level is Global. For example, the first controller press in
        /// HandleAbilityHotkey selects the button and calls this, raising priority. Leaving the
        /// button drops it back through HandleAbilityButtonDeselected.
        /// </summary>
        private void ReregisterInput(bool fromDeselect = false)
        {
            _inputManager.Unregister(this);

            var level = InputLevel.Global;

            var button = _abilityButton.GetSelectable().gameObject;

            if (!fromDeselect &&
                _inputManager.CurrentInputMode == InputManagement.InputMode.Controller &&
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == button &&
                !_isTargetingWithAbility)
            {
                level = InputLevel.HighestPriority;

                _inputManager.RegisterAsButtonPoller(this, level);
            }

            _inputManager.AddInputCallback(level,
                new InputManagement.BasicCallback(InputActions.Battle.UseAbility, HandleAbilityHotkey, InputManagement.InputPhase.OnButtonDown));
        }

        /// <summary>
        /// The targeting type itself is not used, only the fact that targeting began.
        /// </summary>
        private void HandleBeginAbilityTargeting(TroopAbilityTargeting obj)
        {
            _isTargetingWithAbility = true;
        }

        /// <summary>
        /// When targeting ends, the ability button returns only if the ability was not used and
        /// this troop is still the active playable troop. The cancel button is set to false, which
        /// is the default for bool.
        /// </summary>
        private void HandleEndAbilityTargeting(bool usedAbility)
        {
            _isTargetingWithAbility = false;

            _cancelAbilityButton.Active = default;
            _abilityButton.Active = !usedAbility && IsActivePlayableTroop();
        }

        /// <summary>
        /// Raises the end-targeting signal with false. This panel's own HandleEndAbilityTargeting
        /// then restores the ability button.
        /// </summary>
        private void HandleCancelAbilityButtonClicked()
        {
            _hudSignals.OnEndAbilityTargeting.SafeInvoke(false);
        }

        /// <summary>
        /// Raised on controller cancel, spellbook cancel and spell completion; each one lets the
        /// button reappear.
        /// </summary>
        private void HandleCancelCast()
        {
            RefreshAbilityButton();
        }

        /// <summary>
        /// Starting a spell cast hides the ability button until the cast is cancelled or completes.
        /// </summary>
        private void HandleBeginCast(ISpellDefinition obj)
        {
            _abilityButton.Active = default;
        }

        /// <summary>
        /// Any view state change may alter the Idle check in IsActivePlayableTroop.
        /// </summary>
        private void HandleViewStateChanged(BattleTroopViewStateType arg1, BattleTroopViewStateType arg2)
        {
            RefreshAbilityButton();
        }

        /// <summary>
        /// A new turn ends any in-progress ability and refreshes the size, which can change between
        /// turns.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload obj)
        {
            _abilityInProgress = false;

            _sizeText.Text = $"{_troopState.Stats.Size:n0}";

            RefreshAbilityButton();
        }

        /// <summary>
        /// Any troop's move can change which ability targets are valid, so the button is
        /// recomputed.
        /// </summary>
        private void HandleMoved(IBattleTroopState arg1, List<Vector2Int> arg2, int arg3)
        {
            RefreshAbilityButton();
        }

        /// <summary>
        /// Only this troop's statistic changes matter, and only when it has a modifier list.
        /// </summary>
        private void HandleTroopStatisticChanged(int troopId)
        {
            if (_troopState != null && _troopState.BacteriaModifiers != null &&
                _troopState.Id == troopId)
            {
                UpdateBuffsAndNerfs();
            }
        }

        /// <summary>
        /// Unlike the added case, a removal also matters when this troop holds a modifier pointing
        /// at the removed bacteria's id. That covers bacterias owned by other troops or objects
        /// that affect this one.
        /// </summary>
        private void HandleBacteriaRemoved(int troopId, BacteriaReference bacteriaReference)
        {
            if (_troopState != null && _troopState.BacteriaModifiers != null)
            {
                if (_troopState.Id == troopId ||
                    _troopState.BacteriaModifiers.Any(x => x.BacteriaReferenceId == bacteriaReference.Id))
                {
                    UpdateBuffsAndNerfs();
                }
            }
        }

        /// <summary>
        /// Only bacterias added to this troop itself trigger an update.
        /// </summary>
        private void HandleBacteriaAdded(int troopId, BacteriaReference bacteriaReference)
        {
            if (_troopState != null && _troopState.BacteriaModifiers != null &&
                _troopState.Id == troopId)
            {
                UpdateBuffsAndNerfs();
            }
        }

        /// <summary>
        /// Rebuilds both indicators in two passes. The first pass covers bacterias on the troop
        /// itself, and the second covers modifiers that come from other owners. HashSets keep a
        /// bacteria seen through several modifiers from counting twice. One bacteria can land in
        /// both sets: one modifier adding +2 and another adding -1 lights both icons.
        /// </summary>
        private void UpdateBuffsAndNerfs()
        {
            // Without a modifier list there is nothing to classify, so both icons are hidden.
            if (_troopState.BacteriaModifiers == null)
            {
                _buffIcon.gameObject.SetActive(false);
                _nerfIcon.gameObject.SetActive(false);
                return;
            }

            var buffs = new HashSet<BacteriaReference>();
            var nerfs = new HashSet<BacteriaReference>();

            foreach (var bacteria in _troopState.Bacterias)
            {
                // Essence bacterias, durations excluded by DurationPreventsIndicator, and types
                // the lookup marks as not shown on self are skipped.
                if (bacteria.BacteriaType != BacteriaTypes.Essence &&
                    !DurationPreventsIndicator(bacteria.Duration) &&
                    _bacteriaLookup.ShouldShowBuffNerfOnSelf(bacteria.BacteriaType))
                {
                    var bacteriaInfo = _bacteriaLookup.GetInformation(bacteria.BacteriaType);
                    foreach (var bacteriaModifier in bacteriaInfo.ModifierData)
                    {
                        // Positive amounts count as a buff and negative ones as a nerf. A zero
                        // amount adds nothing.
                        if (bacteriaModifier.AmountToAdd > 0)
                        {
                            buffs.Add(bacteria);
                        }

                        if (bacteriaModifier.AmountToAdd < 0)
                        {
                            nerfs.Add(bacteria);
                        }
                    }

                    // A custom effect counts only when its value is non-zero. Custom effects other
                    // than the seven listed add nothing.
                    if (bacteriaInfo.CustomEffectData.CustomEffectValue != 0)
                    {
                        switch (bacteriaInfo.CustomEffectData.CustomEffect)
                        {
                            case GenericBacteriaCustomEffect.Refresh:
                            case GenericBacteriaCustomEffect.InvulnerableRestriction:
                            case GenericBacteriaCustomEffect.GenerateEssence:
                            case GenericBacteriaCustomEffect.MagicImmunityRestriction:
                                buffs.Add(bacteria);
                                break;
                            case GenericBacteriaCustomEffect.Damage:
                            case GenericBacteriaCustomEffect.KillAmount:
                            case GenericBacteriaCustomEffect.Weary:
                                nerfs.Add(bacteria);
                                break;
                        }
                    }
                }
            }

            // Skips modifiers whose owner is this troop, whose bacterias were covered in the first
            // pass. A modifier is processed when its owner type is not a troop state, or when its
            // owner id differs.
            foreach (var modifier in _troopState.BacteriaModifiers)
            {
                if (!typeof(ITroopState).IsAssignableFrom(modifier.BacteriaReferenceOwnerType) ||
                    modifier.BacteriaReferenceOwnerId != _troopState.Id)
                {
                    // The owner is resolved through the facade and the bacteria found by reference
                    // id. A bacteria no longer on its owner gives null and is skipped.
                    var source = _battleFacade.Bacterias.GetOwner(modifier.BacteriaReferenceOwnerId, modifier.BacteriaReferenceOwnerType);
                    var bacteria = source.Bacterias.FirstOrDefault(x => x.Id == modifier.BacteriaReferenceId);

                    if (bacteria != null)
                    {
                        if (!DurationPreventsIndicator(bacteria.Duration))
                        {
                            // This pass also leaves out bacterias from artifacts and
                            // specializations. Custom effects are not classified here.
                            if (bacteria.BacteriaType != BacteriaTypes.Essence && !bacteria.IsFromArtifact() &&
                                !bacteria.IsFromSpecialization())
                            {
                                // The self-display check is bypassed when the owner's Id differs
                                // from this troop's Id.
                                if (_bacteriaLookup.ShouldShowBuffNerfOnSelf(bacteria.BacteriaType) ||
                                    source.Id != _troopState.Id)
                                {
                                    var bacteriaInfo = _bacteriaLookup.GetInformation(bacteria.BacteriaType);
                                    foreach (var bacteriaModifier in bacteriaInfo.ModifierData)
                                    {
                                        if (bacteriaModifier.AmountToAdd > 0)
                                        {
                                            buffs.Add(bacteria);
                                        }

                                        if (bacteriaModifier.AmountToAdd < 0)
                                        {
                                            nerfs.Add(bacteria);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            _buffIcon.gameObject.SetActive(buffs.Count > 0);
            _nerfIcon.gameObject.SetActive(nerfs.Count > 0);

            // The entrance animation and details are refreshed only for a non-empty set. An empty
            // set just leaves its icon inactive.
            if (buffs.Count > 0)
            {
                AnimateIcon(_buffIcon, true);

                if (buffs.Count > 0)
                {
                    var details = new TroopBuffNerfDetails
                    {
                        Bacterias = buffs.ToList(),
                        BacteriaLookup = _bacteriaLookup
                    };
                    
                    _buffIcon.SetDetails(details);
                }
            }
            
            if (nerfs.Count > 0)
            {
                AnimateIcon(_nerfIcon, false);

                if (nerfs.Count > 0)
                {
                    var details = new TroopBuffNerfDetails
                    {
                        Bacterias = nerfs.ToList(),
                        BacteriaLookup = _bacteriaLookup
                    };
                    
                    _nerfIcon.SetDetails(details);
                }
            }
        }

        /// <summary>
        /// DOKill(true) first completes any running tweens on the icon, so a repeat call starts
        /// from a clean state rather than fighting an old tween. The icon is then made transparent,
        /// scaled up 7 times and pushed 100 units below (buff) or above (nerf). After a 0.5 s delay
        /// it tweens over 0.2 s to scale 1, position zero and full opacity.
        /// </summary>
        private void AnimateIcon(UIImage icon, bool isBuff)
        {
            icon.transform.DOKill(true);
            icon.GetImage().DOKill(true);
            var color = Color.white;
            color.a = 0;
            icon.GetImage().color = color;

            icon.transform.localScale = Vector3.one * 7;
            icon.GetImage().rectTransform.anchoredPosition = isBuff ? Vector3.down * 100 : Vector3.up * 100;

            icon.transform.DOScale(1f, 0.2f).SetDelay(0.5f);
            icon.GetImage().rectTransform.DOAnchorPos(Vector2.zero, 0.2f).SetDelay(0.5f);
            icon.GetImage().DOFade(1f, 0.2f).SetDelay(0.5f);
        }

        /// <summary>
        /// Returns true for Permanent, the adventure-scoped durations and Once, and false for every
        /// other duration type.
        /// </summary>
        private bool DurationPreventsIndicator(BacteriaDuration duration)
        {
            switch (duration.Type)
            {
                case BacteriaDurationType.Permanent:
                case BacteriaDurationType.AdventureChapter:
                case BacteriaDurationType.AdventureRound:
                case BacteriaDurationType.AdventureTeamRound:
                case BacteriaDurationType.AdventureNumberOfBattles:
                case BacteriaDurationType.Once:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A special-effect hit hides the panel only when it targets this troop and leaves it dead.
        /// </summary>
        private void HandleSpecialEffectHit(int id)
        {
            if (_troopState.Id == id && !_troopState.GetIsAlive())
            {
                _group.alpha = 0;
            }
        }

        /// <summary>
        /// The size text follows any damage to this troop. A size after damage of zero or less
        /// hides the panel.
        /// </summary>
        private void HandleDamage(OnDamagePayload payload)
        {
            if (payload.Result.StateId == _troopState.Id)
            {
                _sizeText.Text = $"{_troopState.Stats.Size:n0}";

                if (payload.Result.SizeAfter <= 0)
                {
                    _group.alpha = 0;
                }
            }
        }

        /// <summary>
        /// Only reactive attacks (overwatch, spearwall, opportunity and troop attacks) by this
        /// troop while it has an ability active show a notification. It is created with its last
        /// argument false, and the docked icon is then faded out over 0.2 s.
        /// </summary>
        private void HandleAttack(OnAttackPayload payload)
        {
            if (payload.AttackerId == _troopState.Id && _currentAbility != null)
            {
                if (payload.Result.AttackTrigger == AttackTrigger.Overwatch ||
                    payload.Result.AttackTrigger == AttackTrigger.Spearwall ||
                    payload.Result.AttackTrigger == AttackTrigger.Opportunity ||
                    payload.Result.AttackTrigger == AttackTrigger.TroopAttacks)
                {
                    var camera = _cameraLookup.GetBrainCamera();
                    var position = camera.WorldToScreenPoint(_viewLookup.CharacterNodes.HeadNode.position);

                    // Scales the pixel offset by screen height relative to 2160. For example, 50
                    // on a 1080-pixel screen gives 50 / 2160 * 1080 = 25 pixels.
                    float offset = _abilityNotificationOffset;
                    offset /= 2160f;
                    offset *= Screen.height;

                    position += Vector3.up * offset;

                    // Parenting to the panel's parent makes the notification a sibling, so later
                    // panel movement does not carry it.
                    var notification = Instantiate(_abilityNotificationPrefab, position,
                        Quaternion.identity, transform.parent);

                    notification.Show(_troopAbilityIcon.transform.position,
                        _currentAbility.Icon,
                        _localizationHandler.GetText(_currentAbility.NameKey),
                        false);
                    _troopAbilityIcon.GetImage().DOFade(0f, 0.2f).SetEase(Ease.InCubic);
                }
            }
        }

        /// <summary>
        /// Runs before each canvas render while the battle is active and the troop alive. For
        /// example, 30 current health out of 40 max gives a fill of 0.75. The panel's root is moved
        /// to the troop's screen point. The group then eases toward the close-troop offset plus
        /// _offset, so overlapping panels slide apart instead of jumping.
        /// </summary>
        private void HandleRenderCanvas()
        {
            if (_battleFacade.IsBattleActive && _troopState.GetIsAlive())
            {
                _healthFill.fillAmount = Mathf.Clamp01((float)_troopState.CurrentHealth / (float)_troopState.Stats.MaxHealth.GetValue());

                var camera = _cameraLookup.GetBrainCamera();

                transform.position = camera.WorldToScreenPoint(_viewLookup.WorldPosition);
                
                _group.transform.localPosition = Vector3.Lerp(_group.transform.localPosition,
                    GetCloseTroopOffset() + _offset, _lerpSpeed * Time.deltaTime);
            }
        }

        /// <summary>
        /// Reacts to ability activation by any troop. With the debug UI-disable setting on, nothing
        /// is changed, including _abilityInProgress.
        /// </summary>
        private void HandleAbilityActivationBegun(int troopId, TroopAbilityType troopAbilityType, Vector2Int? a)
        {
            if (_clientSettings.Debug.DisableBattleUIAndHoverElements)
            {
                return;
            }

            // Every panel hides its button as soon as any troop begins an ability. Only the panel
            // of the activating troop goes on to show the icon.
            _abilityInProgress = true;
            _abilityButton.Active = default;

            if (_troopState.Id == troopId)
            {
                _troopAbilityIcon.gameObject.SetActive(true);
                // A zero-length fade makes the icon transparent at once, before any delayed
                // fade-in.
                _troopAbilityIcon.GetImage().DOFade(0f, 0f);

                _currentAbility = _abilityManifest.GetDefinition((ushort) troopAbilityType);

                // The icon stays docked only if one of the ability's bacterias has a duration
                // flagged to show on this panel, or the ability is BuildWall, BuildArrowTower or
                // ExcavateNode. A null bacteria list counts as false through the "== true"
                // comparison.
                bool showNotification = _currentAbility.Bacterias?.Any(x => x.GetDuration().ShowsOnBattleTroopStatusPanel) == true ||
                                             troopAbilityType == TroopAbilityType.BuildWall ||
                                             troopAbilityType == TroopAbilityType.BuildArrowTower ||
                                             troopAbilityType == TroopAbilityType.ExcavateNode;

                if (showNotification)
                {
                    _troopAbilityIcon.Sprite = _currentAbility.Icon;
                    // The fade-in waits until just after the notification's dock delay, so the
                    // icon appears as the notification arrives.
                    _troopAbilityIcon.GetImage().DOFade(1f, 0.2f)
                        .SetDelay(TroopAbilityNotification.DOCK_DELAY + 0.2f);

                    var troopAbilityDef = _abilityUtility.GetAbilityDefinition(troopId);
                    var details = _abilityUtility.GetDetails((TroopAbilityType) troopAbilityDef.Id);
                    // Tooltip details for the docked icon leave out the cost section.
                    details.ShowCostSection = false;
                    _troopAbilityIcon.SetDetails(details);
                }

                var camera = _cameraLookup.GetBrainCamera();
                var position = camera.WorldToScreenPoint(_viewLookup.CharacterNodes.HeadNode.position);
                float offset = _abilityNotificationOffset;
                offset /= 2160f;
                offset *= Screen.height;

                position += Vector3.up * offset;

                var notification = Instantiate(_abilityNotificationPrefab, position,
                    Quaternion.identity, transform.parent);

                // The notification gets the docked icon's position as its target, plus the flag
                // that says whether the icon will stay.
                notification.Show(_troopAbilityIcon.transform.position,
                    _currentAbility.Icon,
                    _localizationHandler.GetText(_currentAbility.NameKey),
                    showNotification);
            }
        }

        /// <summary>
        /// Only forgets the ability definition. Hiding the icon is left to DisableAbility.
        /// </summary>
        private void HandleAbilityDeactivated(int troopId, bool a, TroopAbilityType __)
        {
            if (_troopState.Id == troopId)
            {
                _currentAbility = null;
            }
        }

        /// <summary>
        /// With abilityWasAborted the icon is hidden at once. Otherwise it fades out over 0.2 s,
        /// and then its sprite is cleared and it is deactivated. Tweens on the icon component are
        /// killed first.
        /// </summary>
        public void DisableAbility(bool abilityWasAborted)
        {
            _troopAbilityIcon.DOKill();

            if (abilityWasAborted)
            {
                _troopAbilityIcon.gameObject.SetActive(false);
            }
            else
            {
                _troopAbilityIcon.GetImage().DOFade(0f, 0.2f).SetEase(Ease.InCubic).OnComplete(() =>
                {
                    _troopAbilityIcon.Sprite = null;
                    _troopAbilityIcon.gameObject.SetActive(false);
                });
            }
        }

        /// <summary>
        /// Scales the direction returned for nearby troops. For example, x = 1, blocking offset x =
        /// 10 and a container 80 wide at scale 1 give 10 + 40 = 50. The y component is scaled by
        /// the blocking y alone.
        /// </summary>
        private Vector3 GetCloseTroopOffset()
        {
            var offset = _battleFacade.Troops.GetCloseTroopOffset(_troopState.TeamId, _troopState.Position);
            offset.x *= _blockingTroopOffset.x + _container.sizeDelta.x * 0.5f * _container.localScale.x;
            offset.y *= _blockingTroopOffset.y;
            return offset;
        }

        /// <summary>
        /// Uses the ability of the troop whose turn it is. The button shows only if that ability is
        /// not Pass, this panel's troop is the active playable troop, and no ability is in
        /// progress. In controller mode the gamepad selection must also be Abilities. The cancel
        /// button is always switched off here.
        /// </summary>
        private void RefreshAbilityButton()
        {
            int troopIndexInOrder = _battleFacade.Troops.Current.Id;

            var currentAbilityDef =
                _abilityUtility.GetAbilityDefinition(troopIndexInOrder);

            _cancelAbilityButton.Active = false;

            bool showAbilityButton = currentAbilityDef.Id != (uint) TroopAbilityType.Pass &&
                                     IsActivePlayableTroop() && !_abilityInProgress;

            if (_inputManager.CurrentInputMode == InputManagement.InputMode.Controller && _currentGamepadSelectionState != BattleHUDGamepadSelectionState.Abilities)
            {
                showAbilityButton = false;
            }
            
            _abilityButton.Active = showAbilityButton;
            if (showAbilityButton)
            {
                _abilityButton.Sprite = currentAbilityDef.Icon;

                // Under a controller no key name is passed to the tooltip. Otherwise the key
                // mapped to UseAbility is passed.
                string mappedButtonName = _inputManager.CurrentInputMode == InputManagement.InputMode.Controller ? null : _inputManager.GetMappedButtonName(InputActions.Battle.UseAbility);
                
                var ttDetails = _abilityUtility.GetDetails((TroopAbilityType) currentAbilityDef.Id, mappedButtonName);
                _abilityButton.SetDetails(ttDetails);

                // The button is clickable only when the command layer accepts the ability with one
                // sample target from GetAnyValidAbilityTarget.
                _abilityButton.Interactable = _battleFacade.Commands.CanUseTroopAbility(_troopState.Id,
                    GetAnyValidAbilityTarget(currentAbilityDef));
            }
        }

        /// <summary>
        /// True only when the current team is local and not AI-controlled, this troop is the
        /// current troop, and its view is Idle.
        /// </summary>
        private bool IsActivePlayableTroop()
        {
            int troopIndexInOrder = _battleFacade.Troops.Current.Id;

            return _battleFacade.Teams.Current.AiMode == SongsOfConquest.Common.Ai.AiMode.Off
                   && _battleFacade.Teams.IsCurrentLocal
                   && _troopState.Id == troopIndexInOrder
                   && _viewLookup.LatestViewState == BattleTroopViewStateType.Idle;
        }

        /// <summary>
        /// Returns one sample target for CanUseTroopAbility checks, not the target that will be
        /// used. Hex-anywhere targeting uses (0,0). EmptyReachableHex scans column by column (x
        /// outer) and returns the first valid hex, or null if none. Any targeting type without a
        /// case throws, so a new type needs a branch here.
        /// </summary>
        private Vector2Int? GetAnyValidAbilityTarget(ITroopAbilityDefinition abilityDef)
        {
            switch (abilityDef.Targeting)
            {
                case TroopAbilityTargeting.None:
                    return null;

                case TroopAbilityTargeting.AnyHex:
                case TroopAbilityTargeting.AnyHexAndAdjacentHexes:
                case TroopAbilityTargeting.AnyHexAndRadius2:
                    return Vector2Int.zero;

                case TroopAbilityTargeting.EmptyReachableHex:
                    for (int x = 0; x < _battleFacade.Level.Width; x++)
                    {
                        for (int y = 0; y < _battleFacade.Level.Height; y++)
                        {
                            if (_abilityUtility.IsValidTargetForAbility(_troopState,
                                abilityDef, new Vector2Int(x, y)))
                            {
                                return new Vector2Int(x, y);
                            }
                        }
                    }

                    return null;

                case TroopAbilityTargeting.EmptyAdjacentHex:
                    return _troopState.Position.GetNeighbourHexes().FirstOrDefault(np =>
                        _abilityUtility.IsValidTargetForAbility(_troopState,
                            abilityDef, np));


                default:
                    throw new ArgumentOutOfRangeException(
                        $"Don't know how to get any valid target for ability {abilityDef.NameKey} with targeting type {abilityDef.Targeting}. Call a programmer!");
            }
        }

        /// <summary>
        /// A press while this troop cannot act is ignored. Under a controller, the first press only
        /// selects the button, plays a click and raises the hotkey priority. A press while the
        /// button is already selected activates the ability. Other input modes activate at once.
        /// </summary>
        private void HandleAbilityHotkey()
        {
            if (!CanActivateAbility())
            {
                return;
            }
            
            var selectable = _abilityButton.GetSelectable();
            if (_inputManager.CurrentInputMode == InputManagement.InputMode.Controller && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != selectable.gameObject)
            {
                selectable.Select();
                ReregisterInput();
                _soundManager.PostEvent("Common_DefaultClick");
                return;
            }
            
            ActivateAbilityUnchecked();
        }

        private void HandleAbilityButtonClicked()
        {
            if (CanActivateAbility())
            {
                ActivateAbilityUnchecked();
            }
        }

        /// <summary>
        /// Losing selection drops the hotkey back to global priority.
        /// </summary>
        private void HandleAbilityButtonDeselected(UISelectionProxy proxy, UnityEngine.EventSystems.BaseEventData eventData)
        {
            ReregisterInput(true);
        }

        /// <summary>
        /// Controller cancel on the button plays the cancel sound and clears the selection.
        /// </summary>
        private void HandleAbilityButtonCancel(UISelectionProxy proxy, UnityEngine.EventSystems.BaseEventData eventData)
        {
            _soundManager.PostEvent("Common_ClickCancel");
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Checks that the current team is local and this troop is current. Then it asks the
        /// command layer using the same sample target as RefreshAbilityButton.
        /// </summary>
        private bool CanActivateAbility()
        {
            if (!_battleFacade.Teams.IsCurrentLocal || _battleFacade.Troops.Current.Id != _troopState.Id)
            {
                return false;
            }
            var currentAbilityDef = _abilityUtility.GetAbilityDefinition(_troopState.Id);
            return _battleFacade.Commands.CanUseTroopAbility(_troopState.Id, GetAnyValidAbilityTarget(currentAbilityDef));
        }

        /// <summary>
        /// Does no checks of its own; callers go through CanActivateAbility first. The selection is
        /// cleared and any spell cast is cancelled before the buttons are switched. The cancel
        /// signal reaches this panel's HandleCancelCast, whose refresh turns the cancel button off,
        /// so switching the buttons before it would be undone if the signal is handled at once.
        /// </summary>
        private void ActivateAbilityUnchecked()
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            
            _hudSignals.OnControllerCancelCast?.SafeInvoke();

            var currentAbilityDef = _abilityUtility.GetAbilityDefinition(_troopState.Id);
            if (currentAbilityDef.Targeting == TroopAbilityTargeting.None)
            {
                // CanActivateAbility has already confirmed that the current troop is this one, so
                // the current id equals _troopState.Id.
                int troopIndexInOrder = _battleFacade.Troops.Current.Id;

                _battleFacade.Commands.UseTroopAbility(troopIndexInOrder, null);
            }
            else
            {
                // Targeted abilities hand off to the HUD targeting flow. The result returns
                // through HandleEndAbilityTargeting.
                _hudSignals.OnBeginAbilityTargeting?.SafeInvoke(currentAbilityDef.Targeting);

                _abilityButton.Active = false;
                _cancelAbilityButton.Active = true;
            }
        }

        public void Hide()
        {
            _group.alpha = 0f;
        }

        /// <summary>
        /// Only a bound, living troop's panel is made visible again.
        /// </summary>
        public void Show()
        {
            if (_troopState != null && _troopState.GetIsAlive())
            {
                _group.alpha = 1f;
            }
        }
    }
}
