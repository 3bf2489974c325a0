/*
 * Builds the popup UI from three prefabs when bindings are installed, and binds the manager that
 * drives it. The canvas is created through the container so it receives injection. The blocker and
 * popup are plain instantiations placed under the canvas, so they are shown and hidden with it.
 * Each of the three is bound only for injection into SystemPopupManager.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
  public class SystemPopupInstaller : ScriptableObjectInstaller<SystemPopupInstaller>
  {
    [SerializeField]
    private SystemPopupCanvas _canvasPrefab = null;

    [SerializeField]
    private SystemPopupBlocker _blockerPrefab = null;

    [SerializeField]
    private SystemPopup _popupPrefab = null;

    // Interface
    public override void InstallBindings()
    {
      var canvas = Container.InstantiatePrefab(_canvasPrefab).GetComponent<SystemPopupCanvas>();
      // Created as a child of the canvas without container injection; the popup below is created
      // the same way.
      var blocker = Object.Instantiate(_blockerPrefab.gameObject, canvas.transform).GetComponent<ISystemPopupBlocker>();
      var popup = Object.Instantiate(_popupPrefab.gameObject, canvas.transform).GetComponent<ISystemPopup>();
      
      Container.Bind<ISystemPopupCanvas>().FromInstance(canvas)
        .AsSingle()
        .WhenInjectedInto<SystemPopupManager>();
      
      Container.Bind<ISystemPopupBlocker>().FromInstance(blocker)
        .AsSingle()
        .WhenInjectedInto<SystemPopupManager>();
      
      Container.Bind<ISystemPopup>().FromInstance(popup)
        .AsSingle()
        .WhenInjectedInto<SystemPopupManager>();
      
      // The manager is bound to all its interfaces, including IDisposable, so the container can
      // call its Dispose.
      Container.BindInterfacesTo<SystemPopupManager>()
        .AsSingle();
    }
  }
}
