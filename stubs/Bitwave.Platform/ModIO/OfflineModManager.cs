// Stand-in for the mod service client, offline: no mod service is reached, so no mod is known and nobody is blocked.
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Bitwave.Platform.ModIO
{
    public class OfflineModManager : IModManager
    {
        public bool IsSetup { get; private set; }

        public async UniTask SetupForPrimaryUser(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IsSetup = true;
        }

        public async UniTask<ModReference> LoadModReference(string modIdentifier, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return null;
        }

        public async UniTask GetBlockList(List<ModIOUserID> results, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
