using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>
    /// Privileges of the local offline user. Platform privileges such as online multiplayer come
    /// with a platform account or subscription, which the offline user does not have, so every
    /// request is refused.
    /// </summary>
    public class LocalUserPrivilegeManager : IUserPrivilegeManager
    {
        public UniTask<bool> RequestPrivilege(UserPrivilege privilege, bool showUI, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return UniTask.FromResult(false);
        }
    }
}
