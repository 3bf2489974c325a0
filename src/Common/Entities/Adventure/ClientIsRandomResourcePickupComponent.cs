/*
 * Client-side component for a random resource pickup: it binds the random-pickup data types and
 * adds no client behaviour of its own.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ClientIsRandomResourcePickupComponent : AbstractAdventureMapEntityComponent<IsRandomResourcePickupComponentOverridableData, EmptyMapEntityComponentStaticData, IIsRandomResourcePickupComponent>, IClientMapEntityComponent
    {
    }
}
