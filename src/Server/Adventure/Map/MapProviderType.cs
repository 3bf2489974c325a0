/*
 * Names where a map comes from: internal, local, random, downloaded or official.
 */
namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    public enum MapProviderType
    {
        Internal,
        Local,
        Random,
        LocalDownloaded,
        Official
    }
}
