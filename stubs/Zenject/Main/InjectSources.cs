// Stand-in for the DI container's lookup scopes: where a dependency may be searched for.
namespace Zenject
{
    public enum InjectSources
    {
        Any,
        Local,
        Parent,
        AnyParent,
    }
}
