/*
 * Keeps blackboard objects alive for a set number of rounds, then takes them off the blackboard.
 * Subclasses register an object with a round count through AddMaintainedObject. Each NewRoundTick
 * call lowers every count by one, reports the new count through MaintainedObjectChanged, and
 * removes objects at zero or below from both the dictionary and the blackboard. Configure must run
 * before any removal, because removal goes through the stored Blackboard.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI.Blackboard;

namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractAiBlackboardObjectLifecycleKnowledgeSource : IKnowledgeSource
    {
        public bool IsEnabled { get; } = true;
        
        protected Dictionary<IBlackboardObject, int> MaintainedObjects { get; } = new();
        
        protected IBlackboard Blackboard { get; private set; }
        
        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
            BlackboardConfigure(blackboard);
        }

        protected virtual void BlackboardConfigure(IBlackboard blackboard)
        {
            
        }

        protected void AddMaintainedObject(IBlackboardObject blackboardObject, int rounds)
        {
            // Dictionary.Add throws if the same object is already maintained, so an object cannot
            // be registered twice.
            MaintainedObjects.Add(blackboardObject, rounds);
        }
        
        protected void RemoveMaintainedObject(IBlackboardObject blackboardObject)
        {
            MaintainedObjects.Remove(blackboardObject);
            
            Blackboard.RemoveObject(blackboardObject);
        }
        
        protected void NewRoundTick()
        {
            List<IBlackboardObject> toRemove = new();
            
            // Iterates over a copy because the loop body writes to MaintainedObjects, and changing
            // a dictionary while enumerating it throws.
            new List<KeyValuePair<IBlackboardObject, int>>(MaintainedObjects).ForEach(kvp =>
            {
                var rounds = kvp.Value - 1;
                
                MaintainedObjects[kvp.Key] = rounds;
                
                MaintainedObjectChanged(kvp.Key, rounds);

                // For example, an object added with 2 rounds drops to 1 on the first tick and to 0
                // on the second, when it is removed.
                if (rounds <= 0)
                {
                    toRemove.Add(kvp.Key);
                }
            });
            
            // Removal waits until the loop ends, so the dictionary is not changed mid-iteration.
            toRemove.ForEach(RemoveMaintainedObject);
        }

        protected virtual void MaintainedObjectChanged(IBlackboardObject obj, int roundsUntilRemoval)
        {
            
        }
    }
}
