using System;

namespace SongsOfConquest.Common
{
	/// <summary>
	/// Serializable, so reordering the values changes stored data.
	/// </summary>
	[Serializable]
    public enum TroopParentType
    {
        Commander,              // Special.
        MapEntity,              // Special (e.g. dungeons).
        Garrison                // Normal (Towns, Minor Settlements, etc.).
    }
}
