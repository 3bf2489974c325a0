/*
 * Binds the serialized text mesh for injection into CursorText only, then binds CursorText as one
 * non-lazy instance under its interfaces and itself, so its LateTick is registered at scene start.
 */
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class CursorTextInstaller : MonoInstaller<CursorTextInstaller>
    {
        [SerializeField] private UITextMesh _cursorText;

        public override void InstallBindings()
        {
            Container.Bind<UITextMesh>().FromInstance(_cursorText).AsSingle().WhenInjectedInto<CursorText>();
            Container.BindInterfacesAndSelfTo<CursorText>().AsSingle().NonLazy();
        }
    }
}
