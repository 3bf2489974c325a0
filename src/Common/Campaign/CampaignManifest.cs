/*
 * Lists every campaign: built-in definitions serialized on this asset, plus mod campaigns
 * registered at runtime in a dictionary keyed by identifier. As a Zenject installer it binds
 * itself as the single ICampaignManifest instance. Lookup checks built-in campaigns first, then
 * mods, and returns null when neither matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Campaign
{
    [CreateAssetMenu(fileName = "CampaignManifest", menuName = "Commanders/Campaigns/Campaign Manifest")]
    public class CampaignManifest : ScriptableObjectInstaller, ICampaignManifest
    {
        [SerializeField]
        private InternalCampaignDefinition[] _campaigns;

        // Mods
        private Dictionary<string, ICampaignDefinition> _modCampaigns = new Dictionary<string, ICampaignDefinition>();
        /// <summary>
        /// Raised after each successful AddModCampaign; ClearAllModCampaigns does not raise it.
        /// </summary>
        public Action OnModCampaignAdded { get; set; }

        /// <summary>
        /// Dictionary.Add throws on a duplicate identifier, and in that case the listener is not
        /// called.
        /// </summary>
        public void AddModCampaign(string identifier, ICampaignDefinition definition)
        {
            _modCampaigns.Add(identifier, definition);
            OnModCampaignAdded?.Invoke();
        }

        public void ClearAllModCampaigns()
        {
            _modCampaigns.Clear();
        }

        public IEnumerable<string> GetAllCampaignIdentifiers()
        {
            // Built-in identifiers come first in serialized order, followed by mod identifiers.
            List<string> allCampaigns = _campaigns
                .Select(internalDefinition => internalDefinition.Identifier)
                .ToList();

            allCampaigns.AddRange(GetListOfModCampaignIdentifiers());

            return allCampaigns;
        }

        public string[] GetListOfModCampaignIdentifiers()
        {
            return _modCampaigns.Keys.ToArray();
        }

        public ICampaignDefinition GetCampaign(string identifier)
        {
            // Faction.ToString() is what InternalCampaignDefinition returns as its Identifier, so
            // a mod registered under the same name as a built-in faction is never returned here.
            var internalDefinition = _campaigns.FirstOrDefault(x => x.Faction.ToString() == identifier);
            if(internalDefinition != null)
            {
                return internalDefinition;
            }

            // A null identifier gets past the built-in search but makes ContainsKey throw
            // ArgumentNullException.
            if(!_modCampaigns.ContainsKey(identifier))
            {
                return null;
            }

            return _modCampaigns[identifier];
        }

        public override void InstallBindings()
        {
            Container.Bind<ICampaignManifest>().FromInstance(this).AsSingle();
        }
    }
}
