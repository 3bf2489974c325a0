/*
 * Serializable data exposed to the level editor, holding an entity's ambient audio key; the key is
 * empty by default.
 */
using System;
using Newtonsoft.Json;
using SongsOfConquest.LevelEditor;

namespace SongsOfConquest.Common.Entities.Adventure 
{
	[Serializable]
   public class AmbientAudioComponentOverridableData : IMapEntityComponentOverridableData
   {
      [LevelEditor("LevelEditor/AmbientAudioComponentOverridableData/AudioKey")]
      public string AudioKey = string.Empty;
   }
}
