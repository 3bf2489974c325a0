/*
 * Base class for caches of decision inputs that also act as knowledge sources. The invalidation
 * policies are passed to the base cache. Injection supplies the adventure facade, the terrain and
 * the AI pool. Configure only stores the blackboard for subclasses to use.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractDecisionInputCache<TKey, TValue> : AbstractDynamicPolicyCache<TKey, TValue>, IKnowledgeSource, IDecisionInput<TKey, TValue>
    {
        public bool IsEnabled { get; } = true;

        /// <summary>
        /// InjectOptional leaves this null when the container has no binding, so subclasses must
        /// check before using it.
        /// </summary>
        [InjectOptional] protected ICommonAdventureFacade AdventureFacade { get; }

        [InjectOptional] protected IAiTerrain AiTerrain { get; }

        [Inject] protected IAiPool AiPool { get; }

        public AbstractDecisionInputCache(List<IInvalidationPolicy<TKey>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        protected IBlackboard Blackboard { get; private set; }
        
        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }
    }
}
