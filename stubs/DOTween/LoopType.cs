// Stand-in for the tween library's LoopType (DG.Tweening): how a looping tween repeats.
namespace DG.Tweening
{
    public enum LoopType
    {
        Restart,
        Yoyo
    }
}
