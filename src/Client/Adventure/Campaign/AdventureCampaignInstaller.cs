/*
 * Binds the campaign saver and the wielder-vault saver, each as one shared instance under its own
 * type and its interfaces, but only when a client adventure facade is already bound.
 */
using SongsOfConquest.Client.Gamestate;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Campaign
{
    /// <summary>
    /// Binds the campaign savers in the client adventure's container.
    /// </summary>
    public class AdventureCampaignInstaller : Installer<AdventureCampaignInstaller>
    {
        public override void InstallBindings()
        {
            // The check runs at install time, so the facade's binding has to be installed earlier.
            if (!Container.HasBinding<IClientAdventureFacade>())
            {
                UnityEngine.Debug.Log("AdventureCampaignInstaller: no client adventure facade bound; no campaign savers.");
                return;
            }

            Container.BindInterfacesAndSelfTo<AdventureCampaignSaver>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureWielderVaultSaver>().AsSingle();
        }
    }
}
