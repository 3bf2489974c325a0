namespace Fennelia.Utilities
{
    /// <summary>
    /// Where a StateMachine is in the current frame.
    /// </summary>
    public enum TransitionState
    {
        Initializing,
        Updating,
        Changing,
    }
}
