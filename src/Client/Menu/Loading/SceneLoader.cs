/*
 * Loads scenes through Zenject and runs async operations in their own GameObjectContext. Load goes
 * through LoadInternal, which clears input, time scale, the loading waiter and any operation
 * object, then either replaces the current scene directly or, with a loading screen, first
 * switches to the loading screen scene and loads the target additively on top. Both paths wait for
 * an optional ISceneLoadingWaiter in the new scene; the additive path then holds in
 * WaitingForFinalization until FinalizeLoading is called, unloads every other scene and completes.
 * State changes are announced through OnSceneLoaderStateChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Utilities;
using Fennelia.Sound;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Client.Menu.Loading
{
    public class SceneLoader : ISceneLoader
    {
        /// <summary>
        /// Scene used both as the loading screen during loads and as the host scene for async
        /// operations.
        /// </summary>
        public static SceneType AO_LoadingScreen = new SceneType("AOLoadingScreenScene");
        /// <summary>
        /// Static copy of the current options' IsInitialScene, updated at the start of every load.
        /// </summary>
        public static bool IsInitialScene = true;
        public static bool VerboseLogging = false;

        public SceneLoaderOptions CurrentSceneLoaderOptions { get; private set; }
        
        /// <summary>
        /// Held at or below 0.9 while Unity loads and set to 1 only after the scene's loading
        /// waiter completes.
        /// </summary>
        public float CurrentSceneLoadProgress { get; private set; }
        public Action OnSceneLoadStarted { get; set; }
        public Action OnSceneLoadCompleted { get; set; }
        public Action<IAsyncOperation> OnOperationStarted { get; set; }
        public Action<IAsyncOperation> OnOperationStopped { get; set; }
        public Action OnSceneLoaderStateChanged { get; set; }

        public SceneLoaderState State => _currentState;
        
        private ZenjectSceneLoader _zenjectSceneLoader;
        private IAsyncTaskProcessor _taskProcessor;
        private ISoundManager _soundManager;
        private IInputManager _inputManager;
        private readonly DiContainer _globalContainer;
        private SceneType _currentScene;
        
        // ILoadingProgressProducer
        private int _activeAsyncs;
        /// <summary>
        /// Cached messages from the active loading waiter, refreshed only when the waiter's
        /// ActiveAsyncs count differs from _activeAsyncs.
        /// </summary>
        private string[] _loadingMessages = new string[0];
        /// <summary>
        /// Waiter from the most recently loaded scene; dropped at the start and end of every load.
        /// </summary>
        private ISceneLoadingWaiter _activeLoadingWaiter;

        /// <summary>
        /// Host of the running async operation; StartAsyncOperation destroys the previous host
        /// before creating a new one.
        /// </summary>
        private GameObjectContext _currentOperationObject;
        private IAsyncOperation _currentAsyncOperation;

        private SceneLoaderState _currentState;

        /// <summary>
        /// Scenes that post a Common_SceneLoaded_ sound event named after the scene when an
        /// additive load finishes.
        /// </summary>
        private string[] SceneNamesWithSoundKeys;

        public SceneLoader(
            ZenjectSceneLoader zenjectSceneLoader, IAsyncTaskProcessor taskProcessor, ISoundManager soundManager,
            IInputManager inputManager, DiContainer globalContainer)
        {
            _zenjectSceneLoader = zenjectSceneLoader ?? throw new ArgumentNullException("zenjectSceneLoader");
            _taskProcessor = taskProcessor;
            _soundManager = soundManager;
            _inputManager = inputManager;
            _globalContainer = globalContainer;
            // Starts from whatever scene is active when the loader is constructed.
            _currentScene = new SceneType(SceneManager.GetActiveScene().name);
            SceneNamesWithSoundKeys = new string[] { SceneType.Adventure.SceneName, SceneType.Battle.SceneName };
        }

        #region ISceneLoader
        
        public SceneType Current => _currentScene;

        public Async Load(SceneType sceneType, SceneLoaderOptions options, Action<DiContainer> extraBindings = null)
        {
            // Loading the main menu by scene type always resets the overlay choice to the plain
            // main menu.
            if (sceneType.SceneName == SceneType.MainMenu.SceneName)
            {
                MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.MainMenu, extraBindings);
            }

            return LoadInternal(sceneType, options, extraBindings);
        }
        
        public Async Load(MainMenuSceneType sceneType, SceneLoaderOptions options, Action<DiContainer> extraBindings = null)
        {
            MainMenuSceneUtility.SetMainMenuSceneType(sceneType, extraBindings);
            // Extra bindings reach the scene itself only for the plain main menu; for other
            // overlay types they are kept only in MainMenuSceneUtility.
            return LoadInternal(SceneType.MainMenu, options, sceneType == MainMenuSceneType.MainMenu ? extraBindings : null);
        }

        private Async LoadInternal(SceneType sceneType, SceneLoaderOptions options, Action<DiContainer> extraBindings = null)
        {
           

            // Every load drops all input registrations and restores normal time before anything
            // else.
            _inputManager.UnregisterAll();

            Time.timeScale = 1;
            CurrentSceneLoaderOptions = options;
            IsInitialScene = options.IsInitialScene;
            
            var resultAsync = new Async();

            // The previous waiter and any running async operation are discarded so they cannot
            // feed messages or state into the new load.
            ClearActiveLoadingWaiter();
            DestroyOperationObject();

            // The state stays LoadingScene for the whole load, including the loading screen step.
            SetState(SceneLoaderState.LoadingScene);
            
            // Without a loading screen the target replaces everything in one single-mode load;
            // completion raises OnSceneLoadCompleted, completes the returned Async and returns the
            // state to None.
            if (options.UseLoadingScreen == false)
            {
                OnSceneLoadStarted?.Invoke();
                _taskProcessor.Process(LoadSceneSingle(sceneType, extraBindings), () =>
                {
                    OnSceneLoadCompleted?.SafeInvoke();
                    resultAsync.Complete();
                    SetState(SceneLoaderState.None);
                });
            }
            else
            {
                // Shared by both loading-screen branches so the target is always loaded additively
                // on top of the loading screen.
                void LoadAdditive()
                {
                    OnSceneLoadStarted?.Invoke();
                    _taskProcessor.Process(LoadSceneAdditive(sceneType, extraBindings, options), () =>
                    {
                        OnSceneLoadCompleted?.SafeInvoke();
                        resultAsync.Complete();
                        SetState(SceneLoaderState.None);
                    });
                }
                
                // If the loading screen is not already current it is loaded first in single mode,
                // with AOLoadGenericScene bound so it shows loading messages, and the additive
                // load starts once that finishes.
                if (_currentScene != AO_LoadingScreen)
                {
                    var loadLoadingScreenSync = LoadSceneSingle(AO_LoadingScreen, container =>
                    {
                        container.BindInterfacesAndSelfTo<AOLoadGenericScene>().AsSingle();
                    });
                    
                    _taskProcessor.Process(loadLoadingScreenSync, LoadAdditive);
                }
                else
                {
                    LoadAdditive();
                }
            }

            return resultAsync;
        }

        private void ClearActiveLoadingWaiter()
        {
            _loadingMessages = new string[0];
            // -1 marks the cache as stale, so the first query against a new waiter refreshes the
            // messages unless that waiter's count is also -1.
            _activeAsyncs = -1;
            _activeLoadingWaiter = null;
        }

        IEnumerator LoadSceneSingle(SceneType sceneType, Action<DiContainer> extraBindings)
        {
            Log($"Loading single scene: {sceneType.SceneName}");
            var operation = extraBindings != null ? 
                _zenjectSceneLoader.LoadSceneAsync(sceneType.SceneName, extraBindings: extraBindings) : 
                _zenjectSceneLoader.LoadSceneAsync(sceneType.SceneName);
            
            while (!operation.isDone)
            {
                // Progress is held at 0.9 until the late initialization wait below finishes.
                CurrentSceneLoadProgress = Mathf.Min(operation.progress, 0.9f);
                yield return null;
            }
            
            // Waits for the new scene's ISceneLoadingWaiter if it has one; otherwise this is
            // already complete.
            var loadingAsync = GetLateInitializeAsync(sceneType);
            
            while (loadingAsync.IsCompleted == false)
            {
                yield return null;
            }
            
            CurrentSceneLoadProgress = 1;
            ClearActiveLoadingWaiter();

            // Current changes only after the load and wait are done, so during the load it still
            // names the old scene.
            _currentScene = sceneType;
            yield return operation;
        }

        IEnumerator LoadSceneAdditive(SceneType sceneType, Action<DiContainer> extraBindings, SceneLoaderOptions options)
        {
            Log($"Loading additive scene: {sceneType.SceneName}");
            var asyncOperation = extraBindings != null ? 
                _zenjectSceneLoader.LoadSceneAsync(sceneType.SceneName, LoadSceneMode.Additive, extraBindings) :
                _zenjectSceneLoader.LoadSceneAsync(sceneType.SceneName, LoadSceneMode.Additive);
            
            
            // With activation held off Unity stops progress at 0.9, so this loop ends when the
            // scene is ready but not yet activated.
            asyncOperation.allowSceneActivation = false;
            while (asyncOperation.progress < 0.9f)
            {
                CurrentSceneLoadProgress = asyncOperation.progress;
                yield return null;
            }

            // Snapshot taken before activation so objects created by the new scene can be told
            // apart below.
            var existingObjectsOnOldScene = UnityEngine.Object.FindObjectsOfType<GameObject>();
            var newScene = SceneManager.GetSceneByName(sceneType.SceneName);
            
            asyncOperation.allowSceneActivation = true;
            while (newScene.isLoaded == false)
            {
                yield return null;
            }

            // Retries each frame until Unity accepts the scene as active.
            while (SceneManager.SetActiveScene(newScene) == false)
            {
                yield return null;
            }

            // New objects that ended up outside the new scene, e.g. in the old active scene, are
            // moved into it; only root objects are moved because MoveGameObjectToScene takes roots
            // and their children go with them, and a failed move is logged as a warning without
            // stopping the loop.
            var newRootObjects = UnityEngine.Object.FindObjectsOfType<GameObject>().Except(existingObjectsOnOldScene).Where(x => x.scene != newScene );
            foreach (var gameObject in newRootObjects)
            {
                try
                {
                    if (gameObject.transform.parent != null)
                    {
                        continue;
                    }
                    
                    SceneManager.MoveGameObjectToScene(gameObject, newScene);
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(exception.Message);
                }
            }
            
            // WORKAROUND: Let's wait to make sure all objects are already initialized
            yield return new WaitForSeconds(0.1f);

            var loadingAsync = GetLateInitializeAsync(sceneType);
            
            while (loadingAsync.IsCompleted == false)
            {
                yield return null; // Wait a frame
            }
            
            CurrentSceneLoadProgress = 1;
            // Progress is full here, but the loader waits until FinalizeLoading moves the state
            // back to LoadingScene before tearing down the other scenes.
            SetState(SceneLoaderState.WaitingForFinalization);

            while (State == SceneLoaderState.WaitingForFinalization)
            {
                yield return null;
            }
            
            // An array snapshot is iterated so unloading scenes does not shift the scene indices
            // being walked.
            var scenes = GetLoadedScenes();

            foreach (var scene in scenes)
            {
                // Don't unload the new scene, but if for some reason the loaded scene is still open (like if the loading screen takes longer than the map generation) unload
                if (scene.name == sceneType.SceneName || !scene.isLoaded) continue;
                AsyncOperation unloadSceneStatus = null;
                unloadSceneStatus = SceneManager.UnloadSceneAsync(scene);
                // Each unload is awaited before the next one starts.
                while (unloadSceneStatus != null && unloadSceneStatus.isDone == false)
                {
                    yield return null;
                }
                unloadSceneStatus = null;
            }
            
            ClearActiveLoadingWaiter();
            
            _currentScene = sceneType;

            // Only scene names in SceneNamesWithSoundKeys get a loaded sound event.
            if (SceneNamesWithSoundKeys.Contains(_currentScene.SceneName))
            {
                _soundManager.PostEvent($"Common_SceneLoaded_{_currentScene.SceneName}");
            }

            // We shouldn't complete until the scene is actually loaded
            yield return asyncOperation;
        }
        
        #endregion
        
        #region IAsyncOperationManager

        /// <summary>
        /// Optionally switches to the loading screen in single mode first, then replaces any
        /// running operation host with a new one built from extraBindings; those bindings must
        /// provide the IAsyncOperation that CreateOperationObject resolves and starts.
        /// </summary>
        public void StartAsyncOperation(Action<DiContainer> extraBindings, bool useLoadingScreen)
        {
            var loadSceneSync = Async.MakePrecompleted();

            if (useLoadingScreen && Current != AO_LoadingScreen)
            {
                loadSceneSync = Load(AO_LoadingScreen, new SceneLoaderOptions
                {
                    UseLoadingScreen = false
                });
            }

            loadSceneSync.Wait(() =>
            {
                DestroyOperationObject();
                CreateOperationObject(extraBindings);
            });
        }

        private void CreateOperationObject(Action<DiContainer> extraBindings)
        {
            var obj = new GameObject("LoadingAsyncOperation", typeof(GameObjectContext));
            _currentOperationObject = obj.GetComponent<GameObjectContext>();

            // Applies the caller's bindings to the context's own container before it installs.
            _currentOperationObject.PreInstall += () =>
            {
                extraBindings?.Invoke(_currentOperationObject.Container);
            };

            // After resolution the operation is fetched, announced through OnOperationStarted,
            // named in the hierarchy, started, and the state becomes AsyncOperation.
            _currentOperationObject.PostResolve += () =>
            {
                _currentAsyncOperation = _currentOperationObject.Container.Resolve<IAsyncOperation>();
                OnOperationStarted?.SafeInvoke(_currentAsyncOperation);
                Log($"Starting Async Operation: {_currentAsyncOperation.GetType().Name}");
                _currentOperationObject.name = "LoadingAsyncOperation: " + _currentAsyncOperation.GetType().Name;
                _currentAsyncOperation.Start();

                SetState(SceneLoaderState.AsyncOperation);
            };
            
            // Injecting from the current scene's SceneContext lets the operation see that scene's
            // bindings; without one it falls back to the active scene's container and then the
            // global container.
            var sceneContainer = GetSceneContainerFromScene(SceneManager.GetSceneByName(Current.SceneName));
            if (sceneContainer == null)
            {
                Debug.LogError("Failed to find a SceneContext Container from Scene:" + Current.SceneName + " to create an Async Operation. Trying to use the other DiContainer instead (which may very well cause other issues)");
                var containerContainer = GetSceneContainerFromScene(SceneManager.GetActiveScene());
                if (containerContainer == null)
                {
                    containerContainer = _globalContainer;
                }
                containerContainer.Inject(_currentOperationObject); //forces the game object context to install and resolve now.
            }
            else
            {
                sceneContainer.Inject(_currentOperationObject); //forces the game object context to install and resolve now.
            }
        }

        /// <summary>
        /// Announces the stop and resets the state to None only when an operation is running, then
        /// destroys the host object if there is one; with nothing running it does nothing.
        /// </summary>
        private void DestroyOperationObject()
        {
            if (_currentAsyncOperation != null)
            {
                Log($"Async Operation Complete: {_currentAsyncOperation?.GetType().Name}");
                OnOperationStopped?.SafeInvoke(_currentAsyncOperation);
                _currentAsyncOperation = null;
                SetState(SceneLoaderState.None);
            }

            if (_currentOperationObject != null)
            {
                UnityEngine.Object.Destroy(_currentOperationObject.gameObject);
                _currentOperationObject = null;
            }
        }
        
        #endregion
        
        #region ILoadingProgressProducer
        
        public string[] GetSceneLoadingMessages()
        {
            // Asks the waiter for messages only when its active count has changed since the last
            // query; otherwise the cached array is returned.
            if (_activeLoadingWaiter != null && _activeAsyncs != _activeLoadingWaiter.ActiveAsyncs)
            {
                _activeAsyncs = _activeLoadingWaiter.ActiveAsyncs;
                _loadingMessages = _activeLoadingWaiter.GetLoadingMessages();
            }

            return _loadingMessages;
        }
        
        public void FinalizeLoading()
        {
            // Has an effect only while waiting for finalization; the field is set directly, so
            // OnSceneLoaderStateChanged is not raised here, and LoadSceneAdditive's wait loop sees
            // the change on its next frame.
            if (State == SceneLoaderState.WaitingForFinalization)
            {
                _currentState = SceneLoaderState.LoadingScene;
            }
        }

        /// <summary>
        /// Raises OnSceneLoaderStateChanged only on an actual change.
        /// </summary>
        private void SetState(SceneLoaderState state)
        {
            if (_currentState != state)
            {
                _currentState = state;
                OnSceneLoaderStateChanged?.SafeInvoke();
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Returns an Async that completes when the scene's ISceneLoadingWaiter calls back, and
        /// records that waiter as the source of loading messages; a scene without one gets a
        /// precompleted Async.
        /// </summary>
        private Async GetLateInitializeAsync(SceneType sceneType)
        {
            var newScene = SceneManager.GetSceneByName(sceneType.SceneName);
            var loadingWaiter = GetSceneLoadingWaiterFromScene(newScene);
            if (loadingWaiter != null)
            {
                _activeLoadingWaiter = loadingWaiter;
                var waitAsync = new Async();
                loadingWaiter.Wait(() => waitAsync.Complete());
                return waitAsync;
            }

            return Async.MakePrecompleted();
        }

        ISceneLoadingWaiter GetSceneLoadingWaiterFromScene(Scene scene)
        {
            var container = GetSceneContainerFromScene(scene);
            if (container != null && container.HasBinding<ISceneLoadingWaiter>())
            {
                return container.Resolve<ISceneLoadingWaiter>();
            }
            return null;
        }

        /// <summary>
        /// Uses the first root object with a SceneContext on itself or a child; returns null when
        /// the scene has none.
        /// </summary>
        DiContainer GetSceneContainerFromScene(Scene scene)
        {
            DiContainer result = null;
            var gameObjects = scene.GetRootGameObjects();
            for (int i = 0; i < gameObjects.Length; ++i)
            {
                var gameObject = gameObjects[i];
                var sceneContext = gameObject.GetComponentInChildren<SceneContext>();
                if (sceneContext != null)
                {
                    result = sceneContext.Container;
                    break;
                }
            }
            return result;
        }
        
        private Scene[] GetLoadedScenes()
        {
            var scenes = SceneManager.sceneCount;
            Scene[] loadedScenes = new Scene[scenes];
            
            for (int i = 0; i < scenes; i++)
            {
                loadedScenes[i] = SceneManager.GetSceneAt(i);
            }
            return loadedScenes;
        }

        /// <summary>
        /// Writes to the Unity log only while the static VerboseLogging flag is set.
        /// </summary>
        private void Log(string message)
        {
            if (VerboseLogging)
            {
                Debug.Log($"[SceneLoader] {message}");
            }
        }
        #endregion
    }

}
