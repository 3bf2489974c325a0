namespace SongsOfConquest.Client.UI
{
    /// <summary>Marks user interface objects that are kept in a pool and reused instead of destroyed.</summary>
    public interface IPoolable
    {
    }
}
