/*
 * Serializable array of artifact state ids held by an artifact-collection entity.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
   [Serializable]
   public class ArtifactCollectionComponentOverridableData : IMapEntityComponentOverridableData
   {
      public int[] ContainedArtifacts;
   }
}
