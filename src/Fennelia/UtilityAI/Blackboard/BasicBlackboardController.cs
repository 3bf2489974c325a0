/*
 * Registers knowledge sources for one blackboard. KnowledgeSources keeps them in the order first
 * seen, while the set _known filters out nulls and repeats. Add also hands a newly registered
 * source the blackboard through Configure. A repeated or null source is ignored and is not
 * configured again.
 */
using System.Collections.Generic;

namespace Fennelia.UtilityAI.Blackboard
{
    /// <summary>
    /// Keeps the knowledge sources of one blackboard.
    /// </summary>
    public class BasicBlackboardController : IBlackboardController
    {
        protected IBlackboard Blackboard { get; }

        protected List<IKnowledgeSource> KnowledgeSources { get; }

        private readonly HashSet<IKnowledgeSource> _known = new HashSet<IKnowledgeSource>();

        public BasicBlackboardController(IBlackboard blackboard, List<IKnowledgeSource> knowledgeSources = null)
        {
            Blackboard = blackboard;
            KnowledgeSources = new List<IKnowledgeSource>();

            if (knowledgeSources == null)
            {
                return;
            }

            foreach (var knowledgeSource in knowledgeSources)
            {
                // HashSet.Add returns false for a source already seen, so a source listed twice in
                // the argument keeps only its first place.
                if (knowledgeSource != null && _known.Add(knowledgeSource))
                {
                    KnowledgeSources.Add(knowledgeSource);
                }
            }
        }

        public void Add(IKnowledgeSource knowledgeSource)
        {
            if (knowledgeSource == null || !_known.Add(knowledgeSource))
            {
                return;
            }

            KnowledgeSources.Add(knowledgeSource);
            knowledgeSource.Configure(Blackboard);
        }
    }
}
