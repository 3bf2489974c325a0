namespace Fennelia.Utilities
{
    /// <summary>Source of frame time, so time-based code can be driven by a scaled or fake clock.</summary>
    public interface ITime
    {
        float DeltaTime { get; }
    }
}
