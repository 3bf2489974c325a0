using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Options;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// A shim class to better enable automated pooling and entity injection
    /// </summary>
    public class OptionPool<T> : DecisionPool<AbstractPoolableCommonOption<IDecisionInput>, T>
        where T : class, IAiOption<IDecisionInput>, IGenericAutoPoolable
    {
        [Zenject.Inject]
        private IAiFactoryCollection _aiFactory;

        public OptionPool()
        {
            // Both creators go through the injected option factory, so created options get their
            // dependencies injected; a factory result of the wrong type becomes null.
            Create = t => _aiFactory.Option.Create(t) as T;
            CreateCommon = t => _aiFactory.Option.Create(t) as AbstractPoolableCommonOption<IDecisionInput>;
        }
    }
}
