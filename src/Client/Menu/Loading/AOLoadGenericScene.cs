/*
 * Async operation that SceneLoader binds into the loading screen scene to relay scene loading
 * messages as progress. Start reports an empty payload; each Tick polls the scene loader and, when
 * messages exist, joins them one per line and reports them at 0.9 progress.
 */
using System;
using System.Linq;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Utilities;
using Zenject;
using Action = System.Action;

namespace SongsOfConquest.Client.Menu.Loading
{
    public class AOLoadGenericScene : IAsyncOperation, ITickable
    {
        private IMenuSystem _menuSystem;

        public AOLoadGenericScene(IMenuSystem menuSystem)
        {
            _menuSystem = menuSystem;
        }
        public Action<OnProgressPayload> OnProgress { get; set; }

        public void Start()
        {
            OnProgress?.SafeInvoke(new OnProgressPayload());
        }

        public void Stop() {}

        public void Tick()
        {
            var messages = _menuSystem.SceneLoader.GetSceneLoadingMessages();
            if (messages.Length > 0)
            {
                var allMessages = messages.Aggregate(string.Empty, (current, loading) => current + (loading+"\n"));
                OnProgress?.SafeInvoke(new OnProgressPayload
                {
                    ProgressPercent = 0.9f,
                    LoadingText = allMessages
                });
            }
        }
    }
}
