/*
 * Keeps each registered player's reported name in a dictionary keyed by user id; registering again
 * replaces the name and unregistering removes it. Null ids never reach the dictionary, which
 * rejects null keys. Nobody is muted, every permission is granted, and display names fall back to
 * the id's text.
 */
using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>
    /// Players met in sessions, kept in memory; without a platform friends list nobody is blocked.
    /// </summary>
    public class LocalUserRelationshipManager : IUserRelationshipManager
    {
        private readonly Dictionary<NativeUserID, string> _registered = new Dictionary<NativeUserID, string>();

        public bool IsRegistered(NativeUserID userId)
        {
            return userId != null && _registered.ContainsKey(userId);
        }

        public UniTask RegisterUser(NativeUserID userId, string name, CancellationToken cancellationToken)
        {
            // The token is checked before storing, so a cancelled call leaves the dictionary
            // unchanged.
            cancellationToken.ThrowIfCancellationRequested();
            if (userId != null)
            {
                // The indexer overwrites: registering one id as A and then as B leaves B.
                _registered[userId] = name;
            }

            return UniTask.CompletedTask;
        }

        public void UnregisterUser(NativeUserID userId)
        {
            if (userId != null)
            {
                _registered.Remove(userId);
            }
        }

        public void ReportAsRecentlyPlayed(IReadOnlyList<NativeUserID> userIds)
        {
        }

        public bool IsMutedLocally(NativeUserID userId) => false;

        public bool HasPermission(NativeUserID userId, UserPermission permission, out UserPermissionDenyReason denyReason)
        {
            // The out reason must be assigned even though nothing is ever denied.
            denyReason = UserPermissionDenyReason.PermissionGranted;
            return true;
        }

        /// <summary>The name the player registered with, or their id when they are not registered.</summary>
        public DecoratedUserName GetDisplayUserName(NativeUserID userId)
        {
            // A registered empty or null name also falls back to the id.
            if (userId != null && _registered.TryGetValue(userId, out var name) && !string.IsNullOrEmpty(name))
            {
                return new DecoratedUserName(name);
            }

            // A null id yields an empty name.
            return new DecoratedUserName(userId?.StringValue ?? string.Empty);
        }
    }
}
