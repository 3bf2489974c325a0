/*
 * Exposes the platform's primary user to the game and, when the game config has a VIP entry for
 * that user and VIP info is allowed, replaces the name, description and tags with the entry's
 * values. Construction, a game config change, a platform change event for the primary user and
 * setting AllowVipInfo all go through Reload, which rebuilds every field and then raises
 * OnChanged. Dispose removes the two event subscriptions that the constructor made.
 */
using System.Linq;
using Bitwave.Platform;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Settings;

namespace SongsOfConquest.Common
{
    public class LocalUser : ILocalUser, System.IDisposable
    {
        private readonly IPlatformManager _platformManager;
        private readonly IGameConfig _gameConfig;

        private bool _allowFetchingVipData;

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string[] Tags { get; private set; }
        public bool IsVIP { get; private set; }
        public System.Action OnChanged { get; set; }
        public bool AllowVipInfo
        {
            get => _allowFetchingVipData;
            set
            {
                _allowFetchingVipData = value;
                // Reloads on every set, even when the value is unchanged, so OnChanged fires each
                // time.
                Reload();
            }
        }

        public LocalUser(IGameConfig gameConfig, IClientSettings clientSettings, IPlatformManager platformManager)
        {
            _gameConfig = gameConfig;
            _platformManager = platformManager;
            _allowFetchingVipData = clientSettings.AllowVIP;
            _gameConfig.OnChanged += Reload;
            _platformManager.OnUserEvent += OnPlatformUserEvent;
            Reload();
        }

        public void Dispose()
        {
            _gameConfig.OnChanged -= Reload;
            _platformManager.OnUserEvent -= OnPlatformUserEvent;
        }

        private void OnPlatformUserEvent(LocalUserID id, UserEventType eventType)
        {
            // Events for other local users are ignored.
            if (id != _platformManager.PrimaryUser.LocalID) return;
            if (eventType == UserEventType.Change) Reload();
        }

        private void Reload()
        {
            Name = _platformManager.PrimaryUser.Name;
            // Fields are reset first so that a user who no longer has a VIP entry loses the
            // earlier override.
            Description = string.Empty;
            Tags = System.Array.Empty<string>();
            IsVIP = false;
            if (_platformManager.PrimaryUser is INativeLocalUser native && _gameConfig.TryGetVip(((NativeID)native.NetworkID).StringValue, out var vip))
            {
                if (_allowFetchingVipData)
                {
                    Name = vip.name;
                    Description = vip.description;
                    Tags = vip.tags;
                }

                // IsVIP depends only on the config entry; the allow flag only decides whether the
                // entry's name, description and tags replace the platform ones.
                IsVIP = true;
            }

            OnChanged?.Invoke();
        }
    }

    public static class LocalUserExtensions
    {
        /// <summary>
        /// Tags stay empty unless a VIP entry was applied with AllowVipInfo on, so in every other
        /// case this returns false.
        /// </summary>
        public static bool IsDeveloper(LocalUser usr) { return usr.Tags.Contains("developer"); }
    }
}
