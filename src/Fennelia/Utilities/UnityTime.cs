namespace Fennelia.Utilities
{
    /// <summary>Frame time read from the engine's clock.</summary>
    public class UnityTime : ITime
    {
        public float DeltaTime => UnityEngine.Time.deltaTime;
    }
}
