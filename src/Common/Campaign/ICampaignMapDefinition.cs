/*
 * Declares one campaign map entry, plus the small interfaces for its per-difficulty file paths. A
 * map carries its position on the campaign screen, display data, videos, the maps it unlocks, its
 * provider type, and transfer settings for wielders, artifacts, troops, bacterias, game variables
 * and the wallet.
 */
using SongsOfConquest.Server.Adventure.Map.Provider;
using System.Collections.Generic;
using UnityEngine;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Campaign
{
	public interface ICampaignMapDefinition
	{
		Vector2 MapLocation { get;  }

		string DisplayName { get;  }

		string Identifier { get; }

        ICampaignMapPath Paths { get; }

		string IntroVideo { get;  }

		string OutroVideo { get;  }

		string[] UnlocksMaps { get;  }

		string CustomPortrait { get;  }

		string WielderIdentifier { get;  }

		int FrameLevel { get;  }

		CampaignWielderTransferType TransferWielder { get;  }

		List<string> SpecificCommandersToTransfer { get;  }

		CampaignArtifactTransferType TransferArtifacts { get;  }

		CampaignTroopTransferType TransferTroops { get;  }

		bool TransferBacterias { get;  }

		MapProviderType Type { get; }

        ContentProfileType ContentProfile { get;  }

		bool TransferGameVariables { get;  }

		bool TransferWallet { get; }
	}

    /// <summary>
    /// Holds one path entry for each of three difficulties, named in lowercase unlike the rest of
    /// these interfaces.
    /// </summary>
    public interface ICampaignMapPath
    {
        ICampaignMapPathEntry easy { get;  }

        ICampaignMapPathEntry medium { get;  }

        ICampaignMapPathEntry hard { get;  }
    }

    /// <summary>
    /// Wraps a single path string.
    /// </summary>
    public interface ICampaignMapPathEntry
    {
        string path { get;  }
    }
}
