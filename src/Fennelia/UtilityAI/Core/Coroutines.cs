using System.Collections;
using System.Collections.Generic;

namespace Fennelia.UtilityAI.Core
{
    /// <summary>
    /// Steps coroutines that yield other coroutines, so the framework does not depend on how a
    /// task processor treats nested routines.
    /// </summary>
    public static class Coroutines
    {
        /// <summary>
        /// Yields every step of the routine; a yielded IEnumerator is run to its end in place, and
        /// any other yielded value is passed on.
        /// </summary>
        public static IEnumerator Flatten(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);

            while (stack.Count > 0)
            {
                var current = stack.Peek();
                if (!current.MoveNext())
                {
                    stack.Pop();
                    continue;
                }

                if (current.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }

                yield return current.Current;
            }
        }
    }
}
