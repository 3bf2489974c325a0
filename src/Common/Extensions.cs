/*
 * Classifies artifact slots: BothHands, AnyHand and AnyTrinket count as abstract, and all other
 * slot values do not.
 */
using Fennelia.GameConfig;
using UnityEngine;

namespace SongsOfConquest.Common
{
	public static class Extensions
	{
		public static bool IsAbstract(this ArtifactSlot artifactSlot)
		{
			return artifactSlot == ArtifactSlot.BothHands || artifactSlot == ArtifactSlot.AnyHand || artifactSlot == ArtifactSlot.AnyTrinket;
		}
	}
}
