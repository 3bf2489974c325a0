/*
 * Runs one decision per Execute call. The reasoner thinks over the stored context, executes the
 * chosen option, and the returned Async completes only once that option finishes or no option was
 * found. Configure and Reinitialize should supply the blackboard and context before Execute runs.
 * A flag marks a decision in progress, so that a scene load starting can ask the reasoner to abort
 * at the end of the current decision.
 */
#nullable enable
using System;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common.Ai.Debug;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractReasoningAction<T> : IAiAction, IReinitializable<T>, IDisposable
    {
        [Inject] private ISceneLoader _sceneLoader = null!;

        private bool _isMakingDecision;

        public bool CanExecute { get; } = true;

        public bool IsEnabled { get; } = true;

        protected abstract IAiReasoner<T> Reasoner { get; }

        protected IBlackboard Blackboard { get; set; } = null!;

        protected T Context { get; set; } = default!;

        protected Action OnNoOptionsFound { get; set; } = null!;

        /// <summary>
        /// Runs after injection to subscribe to scene load starts; Dispose removes the same
        /// handler.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _sceneLoader.OnSceneLoadStarted += HandleSceneLoadStarted;
        }

        public virtual void Dispose()
        {
            _sceneLoader.OnSceneLoadStarted -= HandleSceneLoadStarted;
        }
        
        private void HandleSceneLoadStarted()
        {
            if (_isMakingDecision)
            {
                Reasoner.Abort(AbortMode.AbortAtEndOfCurrentDecision);
            }
        }

        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }

        public void Reinitialize(T context)
        {
            Context = context;
        }

        public Async Execute()
        {
            var callback = new Async();

            // Set before Think is called so that a scene load that starts during reasoning or
            // option execution triggers the abort.
            _isMakingDecision = true;
            Reasoner.Think(Context, 0).Wait(payload =>
            {
                if (payload?.Option != null)
                {
                    TryLogDecision(payload.Option);
                    // The flag stays set until the option's own Async completes, not just until a
                    // choice is made.
                    payload.Option.Execute().Wait(() =>
                    {
                        _isMakingDecision = false;
                        callback.Complete();
                    });
                }
                else
                {
                    // Even with no option found, the callback is completed, so whoever waits on
                    // Execute is not left hanging.
                    OnNoOptionsFound.SafeInvoke();
                    _isMakingDecision = false;
                    callback.Complete();
                }
            });


            return callback;
        }

        private void TryLogDecision(IAiOption<IDecisionInput> option)
        {
            if (option is IAiDebuggableOption debuggableOption)
            {
                AiDebugLogger.LogExecution(option,debuggableOption.Name);
            }
        }
    }
}
