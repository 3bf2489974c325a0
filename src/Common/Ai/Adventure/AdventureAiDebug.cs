/*
 * An empty class whose only member is an injectable parameterless constructor.
 */
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure {
    public class AdventureAiDebug
    {
        [Inject]
        public AdventureAiDebug() {
        }
    }
}
