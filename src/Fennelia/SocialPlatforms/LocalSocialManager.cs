using System;

namespace Fennelia.SocialPlatforms
{
    /// <summary>
    /// The offline platform: the local user is signed in from the start, under an id kept in
    /// PlayerPrefs (created on first run), and no test branch is active.
    /// </summary>
    public class LocalSocialManager : ISocialManager
    {
        public const string PlatformNameLocal = "Local";
        private const string UserIdKey = "social.localUserId";

        public event Action OnAuthenticationChanged;

        public LocalSocialManager()
        {
            var id = UnityEngine.PlayerPrefs.GetString(UserIdKey, string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                UnityEngine.PlayerPrefs.SetString(UserIdKey, id);
                UnityEngine.PlayerPrefs.Save();
            }

            userId = id;
        }

        public bool IsLoggedIn => true;

        public string userId { get; }

        public string PlatformName => PlatformNameLocal;

        public string CurrentBetaName => string.Empty;
    }
}
