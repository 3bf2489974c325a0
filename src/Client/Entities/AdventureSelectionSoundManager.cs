/*
 * Plays select and deselect sounds for commanders and map entities, and drives an ambience state
 * for each entity from its level. It listens to the selection handler's two change events from
 * Initialize until Dispose. Sounds only play for sources accepted by
 * IsValidSelectionSourceForAudio, but level tracking follows every map entity selection. While an
 * entity with a level component is selected, its level-set event is subscribed, so a level change
 * replays deselect and then select, which refreshes the ambience tier.
 */
namespace SongsOfConquest.Client.Entities
{
    using Fennelia.Cartography;
    using Fennelia.Sound;

    using SongsOfConquest.Client.Gamestate;
    using SongsOfConquest.Common;
    using SongsOfConquest.Common.Entities;
    using SongsOfConquest.Common.Entities.Adventure;

    using System;

    using UnityEngine;

    using Zenject;

    public class AdventureSelectionSoundManager : IInitializable, IDisposable
    {
        private IClientAdventureFacade _facade;
        private ISoundManager _soundManager;
        private readonly ISelectionHandler _selectionHandler;
        private readonly ICartographyConverter _converter;

        /// <summary>
        /// Level component of the selected entity whose OnLevelSet is subscribed, or null when
        /// nothing is subscribed. Unregistering before each registration keeps at most one
        /// subscription alive.
        /// </summary>
        private ILevelComponent _selectedEntityLevelComponent;

        /// <summary>
        /// Selections from any other source change selection silently.
        /// HandleSelectedMapEntityChanged still updates level tracking for them.
        /// </summary>
        private bool IsValidSelectionSourceForAudio(SelectionSource source)
        {
            return source == SelectionSource.World || source == SelectionSource.Hotkey ||
                   source == SelectionSource.CommanderHUD || source == SelectionSource.TownListHUD || source == SelectionSource.GameLogic;
        }

        [Inject]
        public AdventureSelectionSoundManager(IClientAdventureFacade facade, ISoundManager soundManager,
            ISelectionHandler selectionHandler, ICartographyConverter converter)
        {
            _facade = facade;
            _soundManager = soundManager;
            _selectionHandler = selectionHandler;
            _converter = converter;
        }

        public void Initialize()
        {
            _selectionHandler.OnCommanderChanged += HandleSelectedCommanderChanged;
            _selectionHandler.OnMapEntityChanged += HandleSelectedMapEntityChanged;
        }

        public void Dispose()
        {
            _selectionHandler.OnCommanderChanged -= HandleSelectedCommanderChanged;
            _selectionHandler.OnMapEntityChanged -= HandleSelectedMapEntityChanged;

            // Drops the level subscription left by the last selected entity, so that component no
            // longer calls into this instance after disposal.
            UnregisterMapEntityLevelUpgrade();
        }

        private void UpdateAudioValuesForMapEntitySelect(IMapEntity selectedEntity)
        {
            // Entities without a selectable component play no sound and leave ambience untouched.
            if (selectedEntity.GetComponent<ISelectableComponent>() is { } selectable)
            {
                _soundManager.PostEvent(selectable.SelectSoundKey);
                SetMapEntityAmbienceState(selectedEntity);
            }
        }

        private void UpdateAudioValuesForMapEntityDeselect(IMapEntity deselectedEntity)
        {
            if (deselectedEntity.GetComponent<ISelectableComponent>() is { } selectable)
            {
                _soundManager.PostEvent(selectable.DeselectSoundKey);
                UnsetMapEntityAmbienceState(deselectedEntity);
            }
        }

        private void UnsetMapEntityAmbienceState(IMapEntity entity)
        {
            // Only entities that have both a level and a view component, and a non-empty ambience
            // level state key, get that state group reset to "None".
            if (entity.HasComponent<ILevelComponent>() && entity.TryGetComponent<IViewComponent>(out var viewComponent))
            {
                var groupName = viewComponent.AmbienceLevelStateKey;
                if (!string.IsNullOrEmpty(groupName))
                {
                    _soundManager.SetState(groupName, "None");
                }
            }
        }

        /// <summary>
        /// A negative newLevel, the default, means the level is read from the level component. For
        /// example, level 3 sets the group to "Tier_3".
        /// </summary>
        private void SetMapEntityAmbienceState(IMapEntity entity, int newLevel = -1)
        {
            if (entity.HasComponent<ILevelComponent>() && entity.TryGetComponent<IViewComponent>(out var viewComponent))
            {
                var groupName = viewComponent.AmbienceLevelStateKey;
                if (!string.IsNullOrEmpty(groupName))
                {
                    var level = newLevel < 0 ? entity.GetComponent<ILevelComponent>().Level : newLevel;
                    _soundManager.SetState(groupName, $"Tier_{level}");
                }
            }
        }

        private void HandleSelectedMapEntityChanged(MapEntityChangedPayload payload)
        {
            // Always releases the previous subscription first, even when the same entity is
            // reselected, so the registration below never stacks duplicate handlers.
            UnregisterMapEntityLevelUpgrade();

            if (payload.DeselectedMapEntity != null &&
                payload.DeselectedMapEntity.GetComponent<ISelectableComponent>() != null)
            {
                if (IsValidSelectionSourceForAudio(payload.SelectionSource))
                {
                    UpdateAudioValuesForMapEntityDeselect(payload.DeselectedMapEntity);
                }
            }

            if (payload.SelectedMapEntity != null)
            {
                if (IsValidSelectionSourceForAudio(payload.SelectionSource))
                {
                    UpdateAudioValuesForMapEntitySelect(payload.SelectedMapEntity);
                }

                // Registration happens even for sources that play no audio, so later level changes
                // of this selection still update the sound.
                RegisterMapEntityLevelUpgrade(payload.SelectedMapEntity);
            }
        }

        private void HandleSelectedCommanderChanged(CommanderChangedPayload payload)
        {
            // Unlike map entities, commander changes from other sources are ignored entirely.
            if (!IsValidSelectionSourceForAudio(payload.SelectionSource))
            {
                return;
            }

            if (payload.DeselectedCommander != null)
            {
                PlayAudio(payload.DeselectedCommander.Id, CommanderCustomAudio.Deselect, "Deselect");
            }

            if (payload.SelectedCommander != null)
            {
                PlayAudio(payload.SelectedCommander.Id, CommanderCustomAudio.Select, "Select");
            }
        }

        /// <summary>
        /// Commanders without a definition are skipped. Otherwise both the loaded custom clip for
        /// the type and an audio key built from eventKey are handed to TryPlayUnityClipOrPostEvent,
        /// which chooses between them.
        /// </summary>
        private void PlayAudio(int commanderId, CommanderCustomAudio type, string eventKey)
        {
            var definition = _facade.Commanders.GetDefinition(commanderId);
            if (definition == null) return;

            _soundManager.TryPlayUnityClipOrPostEvent(
                definition.LoadCustomAudio(type),
                definition.CreateAudioKey(eventKey)
            );
        }

        private void RegisterMapEntityLevelUpgrade(IMapEntity entity)
        {
            if (entity.TryGetComponent<ILevelComponent>(out var levelComponent))
            {
                _selectedEntityLevelComponent = levelComponent;
                _selectedEntityLevelComponent.OnLevelSet += HandleMapEntityLevelChanged;
            }
        }

        private void UnregisterMapEntityLevelUpgrade()
        {
            if (_selectedEntityLevelComponent != null)
            {
                _selectedEntityLevelComponent.OnLevelSet -= HandleMapEntityLevelChanged;
                _selectedEntityLevelComponent = null;
            }
        }

        private void HandleMapEntityLevelChanged(int oldLevel, int newLevel)
        {
            // Setting the same level does nothing. The handler uses the selection handler's
            // current entity. It replays deselect then select, which posts both sounds again and
            // moves the ambience group from "None" to the tier read from the level component.
            if (oldLevel != newLevel && _selectionHandler.SelectedMapEntity != null)
            {
                UpdateAudioValuesForMapEntityDeselect(_selectionHandler.SelectedMapEntity);
                UpdateAudioValuesForMapEntitySelect(_selectionHandler.SelectedMapEntity);
            }
        }
    }
}
