/*
 * Zenject bindings for a commander view: the idle and move view states and their handler as
 * singletons, a Settings object carrying the serialized world transform, and the CommanderView
 * itself.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander
{
    public class CommanderViewInstaller : MonoInstaller<CommanderViewInstaller>
    {
        //==================================================
        // VARIABLES

        [SerializeField] private UnityTransform _worldTransform = null;

        //==================================================
        // METHODS

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<IdleCommanderViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<MoveCommanderViewState>().AsSingle();
            Container.BindInterfacesAndSelfTo<CommanderViewStateHandler>().AsSingle();

            // The settings are only supplied when injected into CommanderView, so other consumers
            // cannot resolve them.
            Container.Bind<CommanderView.Settings>()
                     .FromInstance( new CommanderView.Settings { WorldTransform = _worldTransform } )
                     .AsSingle()
                     .WhenInjectedInto<CommanderView>();

            Container.BindInterfacesAndSelfTo<CommanderView>().AsSingle();
        }
    }
}
