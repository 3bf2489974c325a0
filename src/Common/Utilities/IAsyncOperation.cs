namespace SongsOfConquest.Common.Utilities
{
    /// <summary>A long operation shown with a progress screen: started, reporting progress, then stopped.</summary>
    public interface IAsyncOperation
    {
        void Start();
    }
}
