// Stand-in for the mod service's description of one mod.
namespace Bitwave.Platform.ModIO
{
    public class ModReference
    {
        public ModReference(string identifier, ModIOUserID creatorId)
        {
            Identifier = identifier;
            CreatorId = creatorId;
        }

        public string Identifier { get; }

        public ModIOUserID CreatorId { get; }
    }
}
