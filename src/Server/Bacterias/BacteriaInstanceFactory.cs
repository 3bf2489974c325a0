/*
 * Zenject placeholder factory for IBacteria instances, with no members of its own.
 */
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Server.Bacterias
{
    public class BacteriaInstanceFactory : Zenject.PlaceholderFactory<IBacteria>
    {
        
    }
}
