/*
 * Binds a pool of dialogue entries built from the prefab under the given parent, injected only
 * into Dialogue. Dialogue itself is bound under its interfaces as a non-lazy singleton.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class DialogueInstaller : MonoInstaller<DialogueInstaller>
    {
        [SerializeField]
        private GameObject _entryPrefab;

        [SerializeField]
        private Transform _parentTransform;

        public override void InstallBindings()
        {
            Container.BindMemoryPoolCustomInterface<IDialogueEntry, UIPool<IDialogueEntry>, IUIPool<IDialogueEntry>>(false)
                     .FromComponentInNewPrefab(_entryPrefab)
                     .UnderTransform(_parentTransform)
                     .WhenInjectedInto<Dialogue>()
                     .NonLazy();
            
            Container.BindInterfacesAndSelfTo<Dialogue>().AsSingle().NonLazy();
        }
    }
}
