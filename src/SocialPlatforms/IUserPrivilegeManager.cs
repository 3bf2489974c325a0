using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>Account privileges of the local user (such as online multiplayer).</summary>
    public interface IUserPrivilegeManager
    {
        /// <summary>Whether the user has the privilege; with showUI the platform may ask the user to resolve a missing one.</summary>
        UniTask<bool> RequestPrivilege(UserPrivilege privilege, bool showUI, CancellationToken cancellationToken);
    }
}
