// Stand-in for the mod service client: setup for the signed-in user, mod lookups and the user's block list.
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Bitwave.Platform.ModIO
{
    public interface IModManager
    {
        bool IsSetup { get; }

        UniTask SetupForPrimaryUser(CancellationToken cancellationToken = default);

        /// <summary>The mod with this identifier, or null when it is not known.</summary>
        UniTask<ModReference> LoadModReference(string modIdentifier, CancellationToken cancellationToken = default);

        UniTask GetBlockList(List<ModIOUserID> results, CancellationToken cancellationToken = default);
    }
}
