/*
 * Empty abstract layer that puts pooled AI actions under adventure AI.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public abstract class AbstractPoolableAdventureAction : AbstractPoolableAiAction
    {
        protected AbstractPoolableAdventureAction()
        {
        }
    }
}
