/*
 * Binds one troop view's object graph in its own container. The view-state classes and the puppet
 * are bound as singletons, then the view itself, which gets a Settings object built from the two
 * transforms assigned in the inspector.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    public class BattleTroopViewInstaller : MonoInstaller<BattleTroopViewInstaller>
    {
        /// <summary>
        /// WorldTransform is the root moved across the battlefield; ContainerTransform is the
        /// parent the pool places the unit prefab under.
        /// </summary>
        [Header("Battle Troop View Settings")]
        public UnityTransform WorldTransform;
        public UnityTransform ContainerTransform;

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<DeadBattleTroopViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<HitBattleTroopViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<IdleBattleTroopViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<MeleeAttackBattleTroopViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<RangedAttackBattleTroopViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<MoveBattleTroopViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<UseAbilityBattleTroopViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleTroopViewPuppet>().AsSingle();

            var settings = new BattleTroopView.Settings()
            {
                WorldTransform = WorldTransform,
                ContainerTransform = ContainerTransform
            };

            // Limited to BattleTroopView, so only that class receives these transforms.
            Container.Bind<BattleTroopView.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<BattleTroopView>();

            Container.BindInterfacesAndSelfTo<BattleTroopView>().AsSingle();
        }
    }
}
