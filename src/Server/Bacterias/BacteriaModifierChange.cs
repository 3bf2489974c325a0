/*
 * Plain data record pairing a modifier with its owner and the kind of change, such as Apply.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Bacterias
{
    public class BacteriaModifierChange
    {
        public BacteriaModifierChangeType ModifierChangeType;
        public IBacteriaOwner Owner;
        public IBacteriaModifier Modifier;
    }
}
