/*
 * A decision pool for considerations. Both delegates build through the consideration factory and
 * cast to T or to IPoolableConsideration, and a failed cast yields null.
 */
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class ConsiderationPool<T> : DecisionPool<IPoolableConsideration, T> where T : class, IGenericAutoPoolable
    {
        [Inject] private IAiFactoryCollection _aiFactory;
        
        public ConsiderationPool()
        {
            Create = t => _aiFactory.Consideration.Create(t) as T;
            CreateCommon = t => _aiFactory.Consideration.Create(t) as IPoolableConsideration;
        }
    }
}
