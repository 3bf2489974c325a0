/*
 * Declares UniqueIdProvider, which holds only an empty parameterless constructor.
 */
namespace _1_SerializableLayer.Gamestate.Shared.Misc
{
    public class UniqueIdProvider
    {
        public UniqueIdProvider()
        {
        }
    }
}
