/*
 * A decision pool for AI actions. Both creation delegates build through the injected action
 * factory, casting to T or to the common action base.
 */
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class ActionPool<T> : DecisionPool<AbstractPoolableCommonAiAction, T> where T : AbstractPoolableAiAction
    {
        [Inject] private IAiFactoryCollection _aiFactory;
        
        public ActionPool()
        {
            // The lambdas read _aiFactory only when called, so field injection after construction
            // still happens in time.
            Create = t => _aiFactory.Action.Create(t) as T;
            CreateCommon = t => _aiFactory.Action.Create(t) as AbstractPoolableCommonAiAction;
        }
    }
}
