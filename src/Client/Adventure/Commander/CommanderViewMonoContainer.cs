/*
 * Holds one pooled commander on the adventure map. Reinitialize binds the commander state into
 * this object's container, resets sprite alpha and hands the commander to the CommanderView. Once
 * the prefab loads, it parents and injects the prefab and wires its animator, nodes, selection
 * marker and raycaster into the view. _isHidden follows Show and Hide, while _isHiddenPermanently
 * is set only by the facade's visibility command and blocks Show until that command makes the
 * commander visible again. Despawning destroys the prefab instance and clears both flags and the
 * view, so the container can be reused.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Utilities;
using System;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander {
	public class CommanderViewMonoContainer : MonoBehaviour {
		[Inject] CommanderView _commanderView = default;

		[Inject] DiContainer _container = default;
		[Inject] ICommonAdventureFacade _facade = default!;

		GameObject _instantiatedCommander;
		bool _isHidden;
		bool _isHiddenPermanently;

		void OnEnable() {
			_facade.Commands.OnCommanderVisibility += HandleCommanderVisibilityChanged;
		}

		void OnDisable() {
			_facade.Commands.OnCommanderVisibility -= HandleCommanderVisibilityChanged;
		}

		public class Pool : MonoMemoryPool<ITeamState, ICommanderState, Async<GameObject>, ICommanderDefinition, CommanderUsageType, CommanderViewMonoContainer> {
			protected override void Reinitialize(ITeamState teamState, ICommanderState commander, Async<GameObject> prefabLoader, ICommanderDefinition definition, CommanderUsageType commanderUsage, CommanderViewMonoContainer commanderViewContainer) {
				// Rebind replaces any ICommanderState left from an earlier spawn of this pooled
				// object, so components injected below see the new commander.
				commanderViewContainer._container.Rebind<ICommanderState>().FromInstance(commander).AsCached();
				CommanderView commanderView = commanderViewContainer.CommanderView;
				Transform worldTransform = (commanderView.WorldTransform as UnityTransform)?.transform;
				// Forces every non-lightmap sprite under the world transform, inactive ones
				// included, back to full opacity, so a reused container starts opaque whatever
				// alpha it was left with.
				foreach (SpriteRenderer spriteRenderer in worldTransform.GetComponentsInChildren<SpriteRenderer>(true).Where(x => x.gameObject.layer != LayerMask.NameToLayer("Lightmap"))) {
					Color color = spriteRenderer.color;
					color.a = 1;
					spriteRenderer.color = color;
				}
				commanderView.SetCommander(commander, definition, commanderUsage);
				// Everything below waits for the prefab loader, and a null instance throws with
				// the definition's name key.
				prefabLoader.Wait(prefabInstance => {
					if (prefabInstance == null) {
						throw new Exception($"Unable to load wielder prefab of {definition.NameKey}");
					}
					prefabInstance.transform.SetParent(worldTransform);
					commanderViewContainer._instantiatedCommander = prefabInstance;
					commanderViewContainer._instantiatedCommander.transform.localPosition = new Vector3(0, 0, -0.13f);
					commanderViewContainer._container.InjectGameObject(prefabInstance);

					Client.View.Animation.ISpriteAnimator animator = commanderViewContainer._instantiatedCommander.GetComponent<Client.View.Animation.ISpriteAnimator>();
					// Uses CharacterNodes from any child if one exists, otherwise adds one to the
					// root, so the view always receives nodes.
					Client.View.Effects.ICharacterNodes nodes = commanderViewContainer._instantiatedCommander.GetComponentInChildren<Client.View.Effects.CharacterNodes>()
						?? commanderViewContainer._instantiatedCommander.AddComponent<Client.View.Effects.CharacterNodes>();
					ICommanderViewSelectionMarker selectionMarker = worldTransform.GetComponent<CommanderViewSelectionMarker>();
					Client.View.ObjectRaycasterBehavior raycasterBehavior = commanderViewContainer._instantiatedCommander.AddComponent<Client.View.ObjectRaycasterBehavior>();
					raycasterBehavior.Refresh(Vector3.one, false);

					commanderView.SetCommanderVisuals(animator, nodes, selectionMarker, raycasterBehavior);

					TeamColorController teamColorController = commanderViewContainer._instantiatedCommander.GetComponent<TeamColorController>();
					if (teamColorController != null) {
						teamColorController.Color = teamState.Color;
					}

					// Hide may have run before the prefab arrived, when it could only set the
					// flag; applying it here keeps the new instance hidden.
					if (commanderViewContainer._isHidden) {
						commanderViewContainer.Hide();
					}
				});
			}

			protected override void OnDespawned(CommanderViewMonoContainer viewContainer) {
				viewContainer._container.Unbind<ICommanderState>();
				Destroy(viewContainer._instantiatedCommander);
				viewContainer._instantiatedCommander = null;
				viewContainer._isHiddenPermanently = false;
				viewContainer._isHidden = false;
				viewContainer.CommanderView.ClearCommander();
			}

			/// <summary>
			/// Places a troop prefab using the settings at the given index: a pixel-snapped offset,
			/// an x scale of -1 to mirror it when Flip is set, identity rotation, and a tint on its
			/// sprite animator if it has one.
			/// </summary>
			public static void ApplyNeutralArmySettings(GameObject prefab, int index, INeutralArmySettings armySettings) {
				NeutralArmyTroopSetting settings = armySettings.GetSettings(index);

				prefab.transform.localPosition = DisplayInformation.MakePixelPerfect(settings.Offset);
				prefab.transform.localScale = new Vector3(settings.Flip ? -1 : 1, 1, 1);
				prefab.transform.localRotation = Quaternion.identity;

				Client.View.Animation.ISpriteAnimator animator = prefab.GetComponent<Client.View.Animation.SpriteAnimator>();
				if (animator != null) {
					animator.Color = settings.Tint;
				}
			}
		}

		public CommanderView CommanderView => _commanderView;
		public bool IsHidden => _isHidden;

		public void Show() {
			if (_isHiddenPermanently) {
				return;
			}

			if (_instantiatedCommander != null) {
				_instantiatedCommander.transform.gameObject.SetActive(true);
				// The parent is activated first and then each direct child; Hide uses the reverse
				// order.
				for (int i = 0; i < _instantiatedCommander.transform.childCount; i++) {
					_instantiatedCommander.transform.GetChild(i).gameObject.SetActive(true);
				}
			}

			_isHidden = false;
		}

		public void Hide() {
			if (_instantiatedCommander != null) {
				for (int i = 0; i < _instantiatedCommander.transform.childCount; i++) {
					_instantiatedCommander.transform.GetChild(i).gameObject.SetActive(false);
				}
				_instantiatedCommander.transform.gameObject.SetActive(false);
			}

			_isHidden = true;
		}

		/// <summary>
		/// Ignores events for other commanders or when no commander is set. The permanent flag is
		/// cleared before Show, otherwise Show would return early.
		/// </summary>
		void HandleCommanderVisibilityChanged(int commanderId, bool shouldBeVisible) {
			if (_commanderView?.CommanderState == null || _commanderView.CommanderState.Id != commanderId) {
				return;
			}

			if (shouldBeVisible) {
				_isHiddenPermanently = false;
				Show();
			} else {
				_isHiddenPermanently = true;
				Hide();
			}
		}

		public Unity.Mathematics.float3 Position => _commanderView.WorldPosition;
		/// <summary>
		/// Zero when no commander is set.
		/// </summary>
		public float Radius => _commanderView.CommanderState?.Stats.ViewRadius.GetValue() ?? 0f;
	}
}
