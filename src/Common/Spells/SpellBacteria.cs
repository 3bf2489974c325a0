/*
 * Serializable pairing of a bacteria type with a spell duration.
 */
using System;

namespace SongsOfConquest.Common.Spells
{
	[Serializable]
	public class SpellBacteria
	{
		public BacteriaTypes BacteriaType;
		public SpellDuration Duration = new SpellDuration();
	}
}
