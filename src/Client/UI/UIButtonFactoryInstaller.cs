/*
 * Binds UIButtonFactory so that each Create makes a new instance of the serialized button prefab
 * and returns the UIButton component on it.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UIButtonFactoryInstaller : MonoInstaller<UIButtonFactoryInstaller>
    {
        [SerializeField] private GameObject _buttonPrefab;
        
        public override void InstallBindings()
        {
            Container.BindFactory<IUIButton, UIButtonFactory>()
                .To<UIButton>()
                .FromComponentInNewPrefab(_buttonPrefab);
        }
    }
}
