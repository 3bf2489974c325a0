/*
 * Installs analytics into the scene container only when the input manager and the troop, faction,
 * wielder, artifact and campaign lookups are all bound. Otherwise it logs one warning and binds
 * nothing.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Campaign;
using Zenject;

namespace Analytics
{
    /// <summary>
    /// Runs the analytics registrations once the services they read are bound.
    /// </summary>
    public class AnalyticsSceneInstaller : Installer<AnalyticsSceneInstaller>
    {
        public override void InstallBindings()
        {
            // Every requirement is checked before deciding, so the warning names all missing
            // services at once, e.g. "missing ITroopLookup, ICampaignManifest".
            var missing = new List<string>();
            Require<IInputManager>(missing);
            Require<ITroopLookup>(missing);
            Require<IFactionLookup>(missing);
            Require<IWielderLookup>(missing);
            Require<IArtifactLookup>(missing);
            Require<ICampaignManifest>(missing);
            if (missing.Count > 0)
            {
                UnityEngine.Debug.LogWarning("AnalyticsSceneInstaller: analytics not installed, missing " + string.Join(", ", missing));
                return;
            }

            AnalyticsInstaller.Install(Container);
        }

        /// <summary>
        /// Adds the short name of T to the list when the container reports no binding for it.
        /// </summary>
        private void Require<T>(List<string> missing)
        {
            if (!Container.HasBinding<T>())
            {
                missing.Add(typeof(T).Name);
            }
        }
    }
}
