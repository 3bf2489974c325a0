/*
 * Answers platform questions for an offline user without any platform calls. The platform comes
 * from PlatformInformation and the user id from the social manager, content restrictions always
 * allow play, and every CrossplayRealm is offered.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.SocialPlatforms;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>
    /// Platform facts for the local offline user: user ids are plain text, there are no parental
    /// restrictions, and every crossplay realm is open.
    /// </summary>
    public class LocalPlatformUtility : IPlatformUtility
    {
        /// <summary>
        /// The list is built once from the enum, so any member added to CrossplayRealm is offered
        /// too. The cast holds because Enum.GetValues returns an array of the enum type.
        /// </summary>
        private static readonly IReadOnlyList<CrossplayRealm> AllRealms = (CrossplayRealm[])Enum.GetValues(typeof(CrossplayRealm));

        private readonly PlatformInformation _platformInformation;
        private readonly ISocialManager _socialManager;

        public LocalPlatformUtility(PlatformInformation platformInformation, ISocialManager socialManager)
        {
            _platformInformation = platformInformation;
            _socialManager = socialManager;
        }

        public Platform CurrentPlatform => _platformInformation.Platform;

        public NativeUserID PrimaryUserNetworkID => new NativeUserID(_socialManager.userId);

        public NativeUserID TryParseFromString(string userId)
        {
            // Surrounding whitespace is trimmed, so " abc " becomes abc; null, empty or blank text
            // gives null.
            return string.IsNullOrWhiteSpace(userId) ? null : new NativeUserID(userId.Trim());
        }

        public bool CanPlayWithUnrestrictedContent() => true;

        public UniTask<IReadOnlyList<CrossplayRealm>> GetAvailableCrossplayRealms(bool forceUpdate, CancellationToken cancellationToken)
        {
            // A cancelled token throws here, before any result is produced.
            cancellationToken.ThrowIfCancellationRequested();
            return UniTask.FromResult(AllRealms);
        }
    }
}
