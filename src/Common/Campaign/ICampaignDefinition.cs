/*
 * Declares a campaign's read-only data: type, identifier, faction, display texts, credits flag,
 * map list and content profile. Background, profile, icon, named textures, sprites and credits
 * JSON all load asynchronously, with images wrapped in IRefCountedAsset handles, and GetMod
 * returns an IMod.
 */
using Fennelia.Utilities;
using ModManagement;

namespace SongsOfConquest.Common.Campaign
{
	public interface ICampaignDefinition
	{
		CampaignType Type { get;  }

		string Identifier { get;  }

		FactionTypes Faction { get;  }

		string Title { get;  }

		string SubTitle { get;  }

		string Description { get;  }

		string Callout { get;  }

		bool HasCredits { get;  }

		System.Collections.Generic.List<ICampaignMapDefinition> Maps { get;  }

		Async<IRefCountedAsset<UnityEngine.Texture2D>> LoadBackground();

		Async<IRefCountedAsset<UnityEngine.Texture2D>> LoadProfile();

		Async<IRefCountedAsset<UnityEngine.Texture2D>> LoadIcon();

		ContentProfileType ContentProfile { get; }

		Async<IRefCountedAsset<UnityEngine.Texture2D>> LoadTexture(string fileName);

		Async<IRefCountedAsset<UnityEngine.Sprite>> LoadSprite(string fileName);

		Async<string> LoadCreditsJson();

		IMod GetMod();
	}
}
