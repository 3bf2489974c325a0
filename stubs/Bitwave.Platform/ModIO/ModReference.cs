// Stand-in for the mod service's description of one mod.
namespace Bitwave.Platform.ModIO
{
    public class ModReference
    {
        public ModIOUserID CreatorId { get; }
    }
}
