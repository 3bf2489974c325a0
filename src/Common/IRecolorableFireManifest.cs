/*
 * Fire colour sets of bright, normal and dark shades, served by index from a manifest.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common
{
	[Serializable]
	public struct RecolorableFireCollection
	{
		public Color bright;
		public Color normal;
		public Color dark;
	}

	public interface IRecolorableFireManifest
	{
		RecolorableFireCollection Get(int index);
		/// <summary>
		/// Named in lowercase, unlike other properties; holds the number of entries that Get
		/// indexes.
		/// </summary>
		int count { get; }
	}
}
