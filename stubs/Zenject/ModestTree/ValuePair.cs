// Stand-in for the DI container's helper library: a pair of two values.
namespace ModestTree.Util
{
    public class ValuePair<T1, T2>
    {
        public ValuePair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }
}
