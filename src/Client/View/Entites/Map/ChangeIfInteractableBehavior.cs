/*
 * Swaps a map entity's animation and toggles child objects depending on whether the selected
 * commander can interact with it. At injection it subscribes to commander changes and applies the
 * state once, using a payload with no commander. Each change applies either the can-interact set
 * or the cannot-interact set. Neither set undoes the other, so an object enabled by one set stays
 * active unless the other set lists it for disabling.
 */
using System;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Entites.Map
{
    /// <summary>
    /// This class will control some elements depending on if the selected commander is
    ///  or not able to interact.
    ///  Used for entities showing some visuals when they are interactable
    /// </summary>
    public class ChangeIfInteractableBehavior : MonoBehaviour
    {
        /// <summary>
        /// Each flag gates its own action, and the matching array or animation name is ignored
        /// while its flag is off.
        /// </summary>
        [Serializable]
        public class ChangeSet
        {
            public bool ChangeAnimation;
            public bool EnableObjects;
            public bool DisableObjects;

            public string AnimationName;
            public GameObject[] ObjectsToEnable;
            public GameObject[] ObjectsToDisable;
        }

        /// <summary>
        /// The two change sets are set up in the inspector, and the sprite animator is looked up
        /// among the children during Initialize.
        /// </summary>
        [Inject]        private IMapEntity _mapEntity;        [Inject]        private IClientAdventureFacade _facade;        [Inject]        private ISelectionHandler _selectionHandler;        [SerializeField] private ChangeSet _canInteract = new ChangeSet();        [SerializeField] private ChangeSet _cannotInteract = new ChangeSet();        private SimpleSpriteAnimator _spriteAnimator;        [Inject]
        public void Initialize()
        {
            _spriteAnimator = GetComponentInChildren<SimpleSpriteAnimator>();

            _selectionHandler.OnCommanderChanged += HandleCommanderSelectionChanged;

            // The initial payload has no commander, so the can-interact set is applied first.
            HandleCommanderSelectionChanged(new CommanderChangedPayload(SelectionSource.None, null, null));
        }

        public void OnDestroy()
        {
            if (_facade != null)
            {
                _selectionHandler.OnCommanderChanged -= HandleCommanderSelectionChanged;
            }
        }

        private void HandleCommanderSelectionChanged(CommanderChangedPayload payload)
        {
            ICommanderState commander = payload.SelectedCommander;

            // No selected commander counts as able to interact.
            bool canInteract = commander == null || _mapEntity.CanInteract(commander.Id, true);

            Refresh(canInteract);
        }

        private void Refresh(bool canInteract)
        {
            ChangeSet changeSet = canInteract
                                      ? _canInteract
                                      : _cannotInteract;

            // The animator is optional, so an entity without one just skips the animation change.
            if (changeSet.ChangeAnimation && _spriteAnimator != null)
            {
                _spriteAnimator.Play(changeSet.AnimationName);
            }

            if (changeSet.EnableObjects)
            {
                // Null entries are skipped, but the array itself must be set whenever
                // EnableObjects is on, because its Length is read.
                for (int i = 0; i < changeSet.ObjectsToEnable.Length; i++)
                {
                    if (changeSet.ObjectsToEnable[i] != null)
                    {
                        changeSet.ObjectsToEnable[i].SetActive(true);
                    }
                }
            }

            if (changeSet.DisableObjects)
            {
                // The same rule applies here: DisableObjects needs a non-null array, and null
                // entries inside it are skipped.
                for (int i = 0; i < changeSet.ObjectsToDisable.Length; i++)
                {
                    GameObject obj = changeSet.ObjectsToDisable[i];
                    if (obj != null)
                    {
                        obj.SetActive(false);
                    }
                }
            }
        }
    }
}
