/*
 * Empty subclass that adds nothing to the pooled action base.
 */
#nullable enable
namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractPoolableCommonAiAction : AbstractPoolableAiAction
    {
    }
}
