namespace Fennelia.Sound
{
    /// <summary>Handle to a posted sound event.</summary>
    public interface IEventController
    {
        bool IsActive { get; }

        void Stop();

        /// <summary>Tells the handle its owner is gone; it is no longer active.</summary>
        void MarkAsDisposed();
    }
}
