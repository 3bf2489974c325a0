// Stand-in for the game engine's UnityEngine API: scenes kept in memory. Loading a scene by name creates an empty scene
// and raises sceneLoaded, where the host puts the scene's contents (its scene contexts).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        internal sealed class SceneInfo {
            public int Handle;
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool IsLoaded;
        }

        private static readonly List<SceneInfo> _scenes = new List<SceneInfo>();
        private static SceneInfo _dontDestroyOnLoad;
        private static int _nextHandle;
        private static SceneInfo _active;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() {
            _active = CreateInfo("Main", 0);
        }

        private static SceneInfo CreateInfo(string name, int buildIndex) {
            var info = new SceneInfo { Handle = ++_nextHandle, Name = name, Path = "Assets/Scenes/" + name + ".unity", BuildIndex = buildIndex, IsLoaded = true };
            _scenes.Add(info);
            return info;
        }

        internal static int ActiveSceneHandle => _active?.Handle ?? 0;

        internal static SceneInfo GetInfo(int handle) {
            foreach (SceneInfo info in _scenes) {
                if (info.Handle == handle) {
                    return info;
                }
            }
            if (_dontDestroyOnLoad != null && _dontDestroyOnLoad.Handle == handle) {
                return _dontDestroyOnLoad;
            }
            return null;
        }

        internal static Scene GetSceneByHandle(int handle) => new Scene(handle);

        internal static void MoveToDontDestroyOnLoad(GameObject root) {
            if (_dontDestroyOnLoad == null) {
                _dontDestroyOnLoad = new SceneInfo { Handle = ++_nextHandle, Name = "DontDestroyOnLoad", Path = string.Empty, BuildIndex = -1, IsLoaded = true };
            }
            SetSceneRecursive(root, _dontDestroyOnLoad.Handle);
        }

        private static void SetSceneRecursive(GameObject go, int handle) {
            go._sceneHandle = handle;
            for (int i = 0; i < go.transform.childCount; i++) {
                SetSceneRecursive(go.transform.GetChild(i).gameObject, handle);
            }
        }

        public static int sceneCount => _scenes.Count;

        public static Scene GetActiveScene() => new Scene(_active.Handle);

        public static bool SetActiveScene(Scene scene) {
            SceneInfo info = GetInfo(scene.handle);
            if (info == null || !info.IsLoaded || info == _dontDestroyOnLoad) {
                return false;
            }
            Scene previous = GetActiveScene();
            _active = info;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(_scenes[index].Handle);

        public static Scene GetSceneByName(string name) {
            foreach (SceneInfo info in _scenes) {
                if (info.Name == name || info.Path == name) {
                    return new Scene(info.Handle);
                }
            }
            return new Scene(0);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) {
            if ((object)go.transform.parent != null) {
                Debug.LogError("Gameobject is not a root in a scene");
                return;
            }
            SetSceneRecursive(go, scene.handle);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// The scene is created, made active and announced before this returns, and the operation
        /// is already complete; Unity loads over later frames. Any name loads here, with build
        /// index -1, where Unity needs the scene in the build settings.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            LoadInternal(sceneName, -1, mode);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        /// <summary>
        /// Roots are destroyed at once, and any scene can be removed here, the last loaded one
        /// included, which Unity refuses.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) {
            Unload(GetInfo(scene.handle));
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        private static void LoadInternal(string name, int buildIndex, LoadSceneMode mode) {
            if (mode == LoadSceneMode.Single) {
                foreach (SceneInfo old in _scenes.ToArray()) {
                    Unload(old);
                }
            }
            SceneInfo info = CreateInfo(name, buildIndex);
            Scene scene = new Scene(info.Handle);
            if (mode == LoadSceneMode.Single || _active == null || !_active.IsLoaded) {
                Scene previous = _active != null ? new Scene(_active.Handle) : default;
                _active = info;
                activeSceneChanged?.Invoke(previous, scene);
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        private static void Unload(SceneInfo info) {
            if (info == null || info == _dontDestroyOnLoad) {
                return;
            }
            var scene = new Scene(info.Handle);
            foreach (GameObject root in scene.GetRootGameObjects()) {
                root.DestroyNow();
            }
            info.IsLoaded = false;
            _scenes.Remove(info);
            if (_active == info) {
                _active = _scenes.Count > 0 ? _scenes[0] : null;
            }
        }
    }
}
