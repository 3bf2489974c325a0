namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// A callback bound to one action. The input manager hands it the action's state each frame
    /// it may receive input; it decides whether to call its handler.
    /// </summary>
    public interface IInputCallback
    {
        ActionReference Action { get; }

        /// <summary>The handler's owner, for unregistering.</summary>
        object Owner { get; }

        void Process(bool wasHeld, bool isHeld, UnityEngine.Vector2 value, UnityEngine.Vector2 previousValue);
    }
}
