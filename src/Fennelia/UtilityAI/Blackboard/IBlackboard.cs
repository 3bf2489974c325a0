using System;
using System.Collections.Generic;

namespace Fennelia.UtilityAI.Blackboard
{
    /// <summary>
    /// Shared AI knowledge: objects put here by knowledge sources, options and actions, readable by
    /// all of them.
    /// </summary>
    public interface IBlackboard
    {
        event Action<BlackboardObjectsAddedPayload> OnObjectAdded;

        event Action<BlackboardObjectsRemovedPayload> OnObjectRemoved;

        /// <summary>
        /// Adding an object that is already on the blackboard does nothing.
        /// </summary>
        void AddObject(IBlackboardObject blackboardObject);

        /// <summary>
        /// Removing an object that is not on the blackboard does nothing.
        /// </summary>
        void RemoveObject(IBlackboardObject blackboardObject);

        /// <summary>
        /// Removes every object, raising OnObjectRemoved for each.
        /// </summary>
        void RemoveAll();

        /// <summary>
        /// The objects of type T in the order they were added. The result is a copy, so objects can
        /// be added or removed while going through it.
        /// </summary>
        IEnumerable<T> GetObjects<T>();
    }
}
