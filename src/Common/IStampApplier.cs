/*
 * Applies cartography value updates with a stamp effect and reports the affected int2 coordinates.
 */
using System;
using Fennelia.Cartography;
using Unity.Mathematics;

namespace SongsOfConquest.Common
{
	public interface IStampApplier
	{
		Action<int2[]> OnApplied { get; set; }

		void Apply(CartographyValueUpdate[] valueUpdates, ApplyStampEffect effect);
	}
}
