// Stand-in for the DI container's factory contracts: Create(...) returns a new value.
namespace Zenject
{
    public interface IFactory
    {
    }

    public interface IFactory<TValue> : IFactory
    {
    }

    public interface IFactory<TParam1, TParam2, TParam3, TValue> : IFactory
    {
        TValue Create(TParam1 param1, TParam2 param2, TParam3 param3);
    }
}
