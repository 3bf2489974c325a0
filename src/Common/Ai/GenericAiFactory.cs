/*
 * Wraps the generic factory so that every object either Create overload produces is registered
 * with the blackboard controller if it is an IKnowledgeSource. All other objects are returned
 * unchanged. Registration happens before the object reaches the caller.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI.Blackboard;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class GenericAiFactory<TKey, TObject> : GenericFactory<TKey, TObject>
    {
        [Inject] private IBlackboardController _blackboardController;
        
        public override TObject Create<T>(IEnumerable<object> extraArgs = null)
        {
            var instantiatedFromFactory = base.Create<T>(extraArgs);
            
            TellBlackboardController(instantiatedFromFactory);
            
            return instantiatedFromFactory;
        }
        
        public override TObject Create(System.Type concreteType, IEnumerable<object> extraArgs = null)
        {
            var instantiatedFromFactory = base.Create(concreteType, extraArgs);
            
            TellBlackboardController(instantiatedFromFactory);
            
            return instantiatedFromFactory;
        }

        void TellBlackboardController(TObject instantiatedFromFactory)
        {
            // A null result fails the `is` test and is not registered.
            if (instantiatedFromFactory is IKnowledgeSource knowledgeSource)
            {
                _blackboardController.Add(knowledgeSource);
            }
        }
    }
}
