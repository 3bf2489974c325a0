/*
 * Names the two sides, left or right, that artwork faces.
 */
namespace SongsOfConquest
{
    public enum ArtworkDirection
    {
        Left,
        Right,
    }
}
