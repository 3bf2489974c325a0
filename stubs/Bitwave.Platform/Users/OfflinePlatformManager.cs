// Stand-in for the platform layer's main service, offline: the signed-in user is the local one, no platform
// features are offered, and profanity masking has no list from a server, so text passes unchanged.
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Bitwave.Platform
{
    public class OfflinePlatformManager : IPlatformManager
    {
        private sealed class LocalPlatformUser : IPlatformUser
        {
            public LocalPlatformUser(string name)
            {
                Name = name;
            }

            public LocalUserID LocalID { get; } = new LocalUserID("0");

            public string Name { get; }
        }

        public OfflinePlatformManager() : this(Environment.UserName)
        {
        }

        public OfflinePlatformManager(string localUserName)
        {
            PrimaryUser = new LocalPlatformUser(string.IsNullOrEmpty(localUserName) ? "Player" : localUserName);
        }

        public IPlatformUser PrimaryUser { get; }

        public event Action<LocalUserID, UserEventType> OnUserEvent;

        public bool SupportsFeature(PlatformFeature feature)
        {
            return false;
        }

        public async UniTask<MaskProfanityResult> MaskProfanity(string text, MaskProfanityParameters parameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return new MaskProfanityResult(text, text);
        }

        public async UniTask MaskProfanity(IEnumerable<string> texts, MaskProfanityParameters parameters, List<MaskProfanityResult> results, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            foreach (var text in texts)
            {
                results.Add(new MaskProfanityResult(text, text));
            }
        }
    }
}
