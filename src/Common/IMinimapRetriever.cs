/*
 * Receives the HUD as an untyped object and produces the minimap texture asynchronously through
 * Async<Texture2D>.
 */
#region

	using Fennelia.Utilities;
	using UnityEngine;

#endregion

namespace SongsOfConquest.Common
{
	public interface IMinimapRetriever 
	{
		void SetMinimapHUDInstance(object hudInstance);
		Async<Texture2D> GenerateMinimapTexture();
	}
}
