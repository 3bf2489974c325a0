/*
 * Keeps blackboard objects in a list in the order they were added and skips nulls and duplicates.
 * OnObjectAdded or OnObjectRemoved is raised only after the list has actually changed. A repeated
 * add, or the removal of an absent object, changes nothing and raises no event. GetObjects filters
 * by type into a new list on each call.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.UtilityAI.Blackboard
{
    /// <summary>
    /// A blackboard keeping its objects in a list, in the order they were added.
    /// </summary>
    public class BasicBlackboard : IBlackboard
    {
        private readonly List<IBlackboardObject> _objects = new List<IBlackboardObject>();

        public event Action<BlackboardObjectsAddedPayload> OnObjectAdded;

        public event Action<BlackboardObjectsRemovedPayload> OnObjectRemoved;

        public void AddObject(IBlackboardObject blackboardObject)
        {
            // Contains compares with Equals, so two distinct objects that are equal under Equals
            // count as one entry.
            if (blackboardObject == null || _objects.Contains(blackboardObject))
            {
                return;
            }

            // The object is stored before the event fires, so a handler calling GetObjects already
            // sees it.
            _objects.Add(blackboardObject);
            OnObjectAdded?.Invoke(new BlackboardObjectsAddedPayload(blackboardObject));
        }

        public void RemoveObject(IBlackboardObject blackboardObject)
        {
            if (blackboardObject == null || !_objects.Remove(blackboardObject))
            {
                return;
            }

            OnObjectRemoved?.Invoke(new BlackboardObjectsRemovedPayload(blackboardObject));
        }

        public void RemoveAll()
        {
            // Removed one at a time, so listeners see each object leave and can read the rest.
            var removed = _objects.ToArray();
            // Looping over a copy keeps RemoveObject from changing the list while the loop is
            // reading it.
            foreach (var blackboardObject in removed)
            {
                RemoveObject(blackboardObject);
            }
        }

        public IEnumerable<T> GetObjects<T>()
        {
            var found = new List<T>();
            foreach (var blackboardObject in _objects)
            {
                if (blackboardObject is T typed)
                {
                    found.Add(typed);
                }
            }

            return found;
        }
    }
}
