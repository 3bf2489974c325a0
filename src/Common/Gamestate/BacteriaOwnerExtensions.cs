
/*
 * Applies each of an owner's bacteria modifiers to that same owner, in list order.
 */
namespace SongsOfConquest.Common.Gamestate
{
    public static class BacteriaOwnerExtensions
    {
        public static void ApplyAllModifiers(this IBacteriaOwner owner)
        {
            for (var i = 0; i < owner.BacteriaModifiers.Count; i++)
            {
                owner.BacteriaModifiers[i].Apply(owner);
            }
        }
    }
}
