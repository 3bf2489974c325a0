namespace Fennelia.Utilities
{
    /// <summary>
    /// Where a StateMachine is with its current state: Initializing right after a change, before
    /// the state's first update; Updating once it has been updated.
    /// </summary>
    public enum TransitionState
    {
        Initializing,
        Updating,
    }
}
