// Stand-in for the tween library's Sequence (DG.Tweening): a chain of tweens; each appended tween has already finished.
namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        internal Sequence() : base(null)
        {
            Finish();
        }

        public Sequence Append(Tween tween)
        {
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            return this;
        }
    }
}
