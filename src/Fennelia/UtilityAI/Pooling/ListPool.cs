using System.Collections.Generic;

namespace Fennelia.UtilityAI.Pooling
{
    /// <summary>
    /// Reuses lists, so repeated thinks do not allocate new ones each time. A returned list is
    /// cleared and handed out again by the next Take.
    /// </summary>
    public class ListPool<T>
    {
        private readonly Stack<List<T>> _free = new Stack<List<T>>();

        public List<T> Take()
        {
            return _free.Count > 0 ? _free.Pop() : new List<T>();
        }

        public void Return(List<T> list)
        {
            if (list == null)
            {
                return;
            }

            list.Clear();
            _free.Push(list);
        }
    }
}
