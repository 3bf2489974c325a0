/*
 * Map entity component with a settable broken flag, a change callback, and identifier, text and
 * sound keys.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IIsBrokenComponent : IMapEntityComponent, IDisposable
	{
		Action OnChanged { get; set; }

		string Identifier { get; }

		bool IsBroken { get; set; }

		string TextKey { get; }

		string SoundKey { get;  }
    }
}
