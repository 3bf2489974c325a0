/*
 * Client variant of the random-map stamp component, adding no behaviour of its own.
 */
namespace SongsOfConquest.Common.Entities
{
    public class ClientRandomMapStampComponent : CommonRandomMapStampComponent,
        IClientMapEntityComponent
    {
    }
}
