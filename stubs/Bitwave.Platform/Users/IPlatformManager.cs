// Stand-in for the platform layer's main service: the signed-in user, supported features and profanity masking.
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Bitwave.Platform
{
    public interface IPlatformManager
    {
        IPlatformUser PrimaryUser { get; }

        event Action<LocalUserID, UserEventType> OnUserEvent;

        bool SupportsFeature(PlatformFeature feature);

        UniTask<MaskProfanityResult> MaskProfanity(string text, MaskProfanityParameters parameters, CancellationToken cancellationToken = default);

        UniTask MaskProfanity(IEnumerable<string> texts, MaskProfanityParameters parameters, List<MaskProfanityResult> results, CancellationToken cancellationToken = default);
    }
}
