namespace SongsOfConquest.Client.UI
{
    /// <summary>A pool of UI items: spawning takes (or makes) one and shows it, despawning hides it for reuse.</summary>
    public interface IUIPool<T>
    {
        T Spawn();
        void Despawn(T item);
    }
}
