/*
 * Base for pooled objects, with a starting pool size of one and no-op reset and dispose hooks.
 */
namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractGenericAutoPoolable : IGenericAutoPoolable
    {
        public virtual int InitialPoolCount => 1;

        public virtual void Reset() { }

        public virtual void Dispose() { }
    }
}
