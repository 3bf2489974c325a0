// Stand-in for the DI container's helper library: a pair of two values (the type only).
namespace ModestTree.Util
{
    public class ValuePair<T1, T2>
    {
    }
}
