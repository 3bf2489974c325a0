/*
 * Pairs a pooled scene object with its injected BattleTroopView and puppet. On each spawn the
 * nested pool binds the troop state into the view's container, instantiates the unit prefab under
 * the container transform, names the world object after the unit, team, id and starting cell, and
 * adds nodes and a raycaster. It then calls SetTroop followed by AddListeners and applies the team
 * colour when the prefab supports it. Despawning undoes this: it removes listeners, destroys the
 * prefab instance, clears the troop and unbinds the state, so the next spawn can bind a new troop.
 */
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;
using Vector2Int = UnityEngine.Vector2Int;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Client.MapEntities;

namespace SongsOfConquest.Client.Battle
{
    public class BattleTroopViewMonoContainer : MonoBehaviour
    {
        [Inject]
        private BattleTroopView _troopView;

        [Inject]
        private IBattleTroopViewPuppet _puppet;

        private ObjectRaycasterBehavior _objectRaycasterBehavior;

        public BattleTroopView TroopView => _troopView;
        public IBattleTroopViewPuppet Puppet => _puppet;

        /// <summary>
        /// The first five type arguments are the spawn arguments Reinitialize receives; the last is
        /// the pooled object.
        /// </summary>
        public class Pool : MonoMemoryPool<IBattleTroopState, IVisualUnitDefinition, IAudioUnitDefinition, Vector2Int, IBattleViewManager, BattleTroopViewMonoContainer>
        {
            [Inject]
            private IFactionLookup _factionLookup;

            [Inject]
            private ILocalizationHandler _localization;

            protected override void Reinitialize(IBattleTroopState troop,
                                                 IVisualUnitDefinition visualDefinition,
                                                 IAudioUnitDefinition audioUnitDefinition,
                                                 Vector2Int mapSize,
                                                 IBattleViewManager viewManager,
                                                 BattleTroopViewMonoContainer troopViewContainer)
            {
                var view = troopViewContainer.TroopView;

                // Scene-local context to manage the lifetime of the TroopState's injected dependencies.
                view.Container.Bind<IBattleTroopState>().FromInstance(troop).AsSingle();

                var go = view.Container.InstantiatePrefab(visualDefinition.Prefab);
                // Casts the view's transforms back to UnityTransform, so they must be
                // UnityTransform instances, as the installer's fields are.
                var worldTransform = ((UnityTransform)view.WorldTransform).transform;
                var containerTransform = ((UnityTransform)view.ContainerTransform).transform;

                go.transform.SetParent(containerTransform);
                go.transform.Reset();

                string unitName = _localization.GetText(_factionLookup.GetUnit(troop.Reference).NameKey);
                worldTransform.name = $"{unitName} (team:{troop.TeamId}) (troopId:{troop.Id}) (startingPos:{troop.Position})";

                var spriteAnimator = go.GetComponent<SpriteAnimator>();
                spriteAnimator.Generate(false);

                // nodes
                var nodes = go.GetComponentInChildren<CharacterNodes>() ?? go.AddComponent<CharacterNodes>();
                troopViewContainer._objectRaycasterBehavior = go.AddComponent<ObjectRaycasterBehavior>();
                troopViewContainer._objectRaycasterBehavior.Refresh(Vector3.one, false);
                
                // SetTroop must come before AddListeners, which subscribes to the troop that
                // SetTroop stores.
                view.SetTroop(troop, spriteAnimator, audioUnitDefinition, visualDefinition, mapSize, viewManager, nodes);
                view.AddListeners();

                var teamColorController = go.GetComponent<TeamColorController>();
                // Team colouring is optional; prefabs without a TeamColorController keep their own
                // colours.
                if (teamColorController != null)
                {
                    teamColorController.Color = viewManager.GetTroopColor(troop.Id);
                }
            }

            protected override void OnDespawned(BattleTroopViewMonoContainer viewContainer)
            {
                // Listeners are removed before ClearTroop, because RemoveListeners reads the troop
                // that ClearTroop nulls; destroying the children then removes the prefab instance
                // and the raycaster added on spawn.
                viewContainer.TroopView.RemoveListeners();
                viewContainer.TroopView.ContainerTransform.DestroyAllChildren(false);
                viewContainer.TroopView.ClearTroop();
                viewContainer.TroopView.Container.Unbind<IBattleTroopState>();
            }
        }
    }
}
