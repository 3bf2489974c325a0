// Stand-in for the tween library's TweenCallback (DG.Tweening): a tween event handler.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
