// Stand-in for the tween library's DOGetter/DOSetter (DG.Tweening.Core): read and write the value a generic tween drives.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);
}
