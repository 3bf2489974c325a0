// Stand-in for the DI container's scene loader: loads a scene and hands extra bindings to the scene context that runs next.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public class ZenjectSceneLoader
    {
        private readonly DiContainer _container;

        public ZenjectSceneLoader(DiContainer container)
        {
            _container = container;
        }

        public AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode loadMode = LoadSceneMode.Single, Action<DiContainer> extraBindings = null)
        {
            SceneContext.ExtraBindingsInstallMethod = extraBindings;
            // An additive scene's context sees this scene's bindings; a single load starts from the parent of this scene.
            SceneContext.NextParentContainer = loadMode == LoadSceneMode.Additive ? _container : _container.ParentContainer;
            return SceneManager.LoadSceneAsync(sceneName, loadMode);
        }
    }
}
