/*
 * Routes end-turn checks and requests to a simple or an advanced provider. The provider is picked
 * from the client settings on every call, so a changed setting takes effect at once. Before ending
 * the turn, it may ask the player to confirm when a local commander still has much of its movement
 * unspent. InstallBindings binds the two concrete providers only for injection into this class. It
 * then exposes this class under its interfaces as the single end-turn provider.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using System;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Adventure
{
    public class CommonEndTurnProvider : IEndTurnProvider, IInitializable, IDisposable
    {
        private readonly IClientSettings _clientSettings;
        private readonly SimpleEndTurnProvider _simpleEndTurnProvider;
        private readonly AdvancedEndTurnProvider _advancedEndTurnProvider;

        /// <summary>
        /// These are field-injected, so they are still null inside the constructor and are only set
        /// once Zenject injects members after construction.
        /// </summary>
        [Inject]
        private IMenuSystem _menuSystem;
        [Inject]
        private IClientAdventureFacade _adventureFacade;

        public CommonEndTurnProvider(
            IClientSettings clientSettings,
            SimpleEndTurnProvider simpleEndTurnProvider,
            AdvancedEndTurnProvider advancedEndTurnProvider
            )
        {
            _clientSettings = clientSettings;
            _simpleEndTurnProvider = simpleEndTurnProvider;
            _advancedEndTurnProvider = advancedEndTurnProvider;
        }

        public void Initialize()
        {
            // Only the advanced provider is forwarded the initialize and dispose calls from here.
            _advancedEndTurnProvider.Initialize();
        }

        public void Dispose()
        {
            _advancedEndTurnProvider?.Dispose();
        }

        private IEndTurnProvider GetProvider()
        {
            // The setting is stored as an integer and cast. A value that is neither Simple nor
            // Advanced reaches the default branch and throws out of both CanEndTurn and
            // TryEndTurn.
            EndTurnProviderTypes providerType = (EndTurnProviderTypes)_clientSettings.EndTurnProvider;
            switch (providerType)
            {
                case EndTurnProviderTypes.Simple:
                    return _simpleEndTurnProvider;
                case EndTurnProviderTypes.Advanced:
                    return _advancedEndTurnProvider;
                default:
                    throw new NotImplementedException($"Missing implementation for {providerType}");
            }
        }

        public EndTurnType CanEndTurn(out string message, bool isReady)
        {
            return GetProvider().CanEndTurn(out message, isReady);
        }

        public void TryEndTurn(out string message, bool isReady)
        {
            // This is set first because the confirm path returns before any provider writes a
            // message, so in that case the caller always gets an empty message.
            message = string.Empty;

            // Confirmation is asked only when all three hold: a commander passes the movement
            // threshold, ConfirmEndTurn is enabled, and the request marks the team ready. Other
            // requests go straight to the provider.
            if (HasMovesLeft() && _clientSettings.ConfirmEndTurn && isReady)
            {
                // The position is 90% across and 10% up the screen's pixel size, so a 1920x1080
                // screen gives (1728, 108).
                Vector2 position = new Vector2(Screen.width * 0.9f, Screen.height * 0.1f);
                _menuSystem.ShowConfirmPopup("Adventure/EndTurn/Confirm/Header", "Adventure/EndTurn/Confirm/Description", position, true, InputLevel.FocusedMenu)
                .Wait(confirm =>
                {
                    // The end turn runs later, inside the popup callback, and only on confirm. Any
                    // message it produces there is discarded.
                    if (confirm)
                    {
                        GetProvider().TryEndTurn(out string _, isReady);
                    }
                });
                return;
            }

            GetProvider().TryEndTurn(out string msg, isReady);
            message = msg;
        }

        private bool HasMovesLeft()
        {
            float moveThreshold = 0.6f;
            bool movesleftOnAny = false;
            foreach (Common.Gamestate.ICommanderState commander in _adventureFacade.Commanders.GetForTeam(_adventureFacade.Teams.LocalTeamInControlId))
            {
                // Commanders stored in a building are skipped whatever their moves.
                if (commander.IsStoredInBuilding())
                {
                    continue;
                }

                // This compares moves left to full movement. With movement 10, 7 moves left gives
                // 0.7 and counts, while 6 gives exactly 0.6 and does not.
                if (commander.MovesLeft / commander.Stats.Movement.GetValue() > moveThreshold)
                {
                    return true;
                }
            }

            // This is never set to true, so the result is false whenever no commander passes the
            // threshold, including when the team has no commanders.
            return movesleftOnAny;
        }

        public static void InstallBindings(DiContainer container)
        {
            // WhenInjectedInto limits these two bindings to CommonEndTurnProvider. Other requests
            // for IEndTurnProvider resolve to the composite bound on the last line.
            container.BindInterfacesAndSelfTo<SimpleEndTurnProvider>().AsSingle().WhenInjectedInto<CommonEndTurnProvider>();
            container.BindInterfacesAndSelfTo<AdvancedEndTurnProvider>().AsSingle().WhenInjectedInto<CommonEndTurnProvider>();
            container.BindInterfacesTo<CommonEndTurnProvider>().AsSingle();
        }
    }

}
