/*
 * When a win condition completes, goes through each team in the winning partnership, skips remote
 * and AI teams, and offers every commander of the remaining teams to the wielder vault. Initialize
 * and Dispose add and remove the event handler. There is no game-mode check here, so this runs for
 * any mode, not only campaigns.
 */
using System;
using System.Linq;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using Debug = UnityEngine.Debug;

namespace SongsOfConquest.Client.Adventure.Campaign
{
    public class AdventureWielderVaultSaver : IInitializable, IDisposable
    {
        private readonly IClientAdventureFacade _adventureFacade;
        private readonly IWielderVault              _wielderVault;

        public AdventureWielderVaultSaver(IClientAdventureFacade         adventureFacade,
                                            IWielderVault wielderVault)
        {
            _adventureFacade  = adventureFacade;
            _wielderVault      = wielderVault;
        }

        public void Initialize()
        {
            _adventureFacade.Commands.OnWinConditionComplete += HandleWinConditionCompleted;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnWinConditionComplete -= HandleWinConditionCompleted;
        }

        private void HandleWinConditionCompleted(AdventureGameResult payload)
        {
            var winningPartnership = _adventureFacade.Teams.GetPartnershipByPartnershipId(payload.WinningPartnershipId);
            var teams = winningPartnership.TeamsInPartnership;

            for (int teamIndex = 0; teamIndex < teams.Length; teamIndex++)
            {
                //Ensure playable and not controlled by AI
                int teamId = teams[teamIndex];
                if (_adventureFacade.Teams.GetIsRemoteOrAI(teamId))
                {
                    continue;
                }

                // This includes every commander whose team id matches, whether it is alive or not.
                var wielders = _adventureFacade.Commanders.All.Where(x => x.TeamId == teamId);
                foreach (var wielder in wielders)
                {
                    TryStoreWielder(wielder);
                }
            }
        }

        private void TryStoreWielder(ICommanderState state)
        {
            // Only commanders whose vault settings have save set are stored, and the same settings
            // are passed to the vault.
            if(!state.WielderVaultSettings.save)
            {
                return;
            }
            
            _wielderVault.Save(_adventureFacade,  state, state.WielderVaultSettings);
        }
    }
}
