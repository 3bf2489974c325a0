namespace SongsOfConquest.Common.Utilities
{
    /// <summary>A data asset listed in a manifest, identified by the id the manifest gives it.</summary>
    public interface IManifestableObject
    {
        ushort Id { get; }
    }
}
