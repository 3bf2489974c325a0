namespace Fennelia.Utilities
{
    /// <summary>
    /// Where a StateMachine is in the current frame: Initializing until it is updated in the frame,
    /// Updating from its update on, Changing while a change (the old state's exit and the new
    /// state's enter) runs.
    /// </summary>
    public enum TransitionState
    {
        Initializing,
        Updating,
        Changing,
    }
}
