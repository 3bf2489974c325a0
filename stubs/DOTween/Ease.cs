// Stand-in for the tween library's Ease (DG.Tweening): the easing curve name (tweens jump to the end, so it has no effect).
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutQuad,
        InCubic,
        OutCubic,
        OutExpo,
        OutBack
    }
}
