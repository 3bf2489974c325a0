/*
 * Declares a manifestable dialogue speaker: a name key, a portrait loader type, the commander,
 * troop, sprite or map entity blueprint and level the portrait can come from, and a colour.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Dialogue
{
	public interface IDialoguePersonaDefinition : IManifestableObject
	{
		string NameKey { get;  }

        DynamicPortraitLoaderType PortraitType { get;  }

		CommanderReference CommanderReference { get;  }	

		TroopReference TroopReference { get; }

		Sprite Sprite { get; }

		ushort MapEntityBlueprintId { get;  }

        int MapEntityLevel { get;  }

		Color Color { get;  }
	}
}
