/*
 * Hands the shared AI blackboard to every injected knowledge source during initialization, so that
 * each one can configure itself against it.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI.Blackboard;
using Zenject;

namespace SongsOfConquest.Common.Ai.Blackboard
{
    public class AiBlackboardController : BasicBlackboardController, IInitializable
    {
        [Inject]
        public AiBlackboardController(IBlackboard blackboard, List<IKnowledgeSource> knowledgeSources = null) : base(blackboard, knowledgeSources)
        {

        }

        public void Initialize()
        {
            KnowledgeSources.ForEach(ks => { ks.Configure(Blackboard); });
        }
    }
}
