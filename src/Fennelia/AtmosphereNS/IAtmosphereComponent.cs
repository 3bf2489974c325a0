namespace Fennelia.AtmosphereNS
{
    /// <summary>
    /// A place on the map with its own weather: full strength within Radius, fading out over
    /// BlendDistance beyond it.
    /// </summary>
    public interface IAtmosphereComponent : SongsOfConquest.Common.Entities.IMapEntityComponent
    {
    }
}
