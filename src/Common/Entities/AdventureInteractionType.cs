/*
 * Lists adventure interaction kinds, numbered implicitly from None as 0, which is also the default
 * value.
 */
namespace SongsOfConquest.Common.Entities
{
    public enum AdventureInteractionType
    {
        None,
        Pillage,
        Repair,
        Select,
        Interact,
        Attack,
        Pickup,
        Visit,
        Claim,
        Teleport
    }
}
