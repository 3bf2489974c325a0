/*
 * Declares a registry of campaigns keyed by string identifier, in which mod campaigns can be added
 * or all cleared, with an OnModCampaignAdded callback slot.
 */
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Campaign
{
	public interface ICampaignManifest
	{
		Action OnModCampaignAdded { get; set; }

		ICampaignDefinition GetCampaign(string identifier);

		void AddModCampaign(string identifier, ICampaignDefinition definition);

		void ClearAllModCampaigns();

		string[] GetListOfModCampaignIdentifiers();

		IEnumerable<string> GetAllCampaignIdentifiers();
	}
}
