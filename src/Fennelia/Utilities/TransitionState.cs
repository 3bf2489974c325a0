namespace Fennelia.Utilities
{
    /// <summary>
    /// Where a StateMachine is with its current state: Initializing while a change is running
    /// (the old state's exit and the new state's enter) and before any state was entered;
    /// Updating once the new state has been entered, while it runs its updates.
    /// </summary>
    public enum TransitionState
    {
        Initializing,
        Updating,
    }
}
