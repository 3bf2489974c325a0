using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>The other players the local user meets: their names, mutes and what the user may do with them.</summary>
    public interface IUserRelationshipManager
    {
        bool IsRegistered(NativeUserID userId);

        /// <summary>Starts tracking a player met in a session, under the name they report.</summary>
        UniTask RegisterUser(NativeUserID userId, string name, CancellationToken cancellationToken);

        void UnregisterUser(NativeUserID userId);

        void ReportAsRecentlyPlayed(IReadOnlyList<NativeUserID> userIds);

        bool IsMutedLocally(NativeUserID userId);

        /// <summary>Whether the local user may do the given thing with the player; when not, why.</summary>
        bool HasPermission(NativeUserID userId, UserPermission permission, out UserPermissionDenyReason denyReason);

        DecoratedUserName GetDisplayUserName(NativeUserID userId);
    }
}
