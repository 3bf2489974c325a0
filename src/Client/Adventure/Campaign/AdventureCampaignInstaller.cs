using SongsOfConquest.Client.Gamestate;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Campaign
{
    /// <summary>
    /// Binds, in the client adventure's container, the savers that store a won campaign level
    /// (IAdventureCampaignSaver) and the commanders kept in the vault, once that container has the
    /// client adventure facade; installers binding it go first.
    /// </summary>
    public class AdventureCampaignInstaller : Installer<AdventureCampaignInstaller>
    {
        public override void InstallBindings()
        {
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
