/*
 * Serializable level-editor settings for a component: a status type, with IsEnabled true only for
 * Enabled, plus localization and sound keys that the editor hides while the type is Enabled.
 */
using System;
using Fennelia.Utilities;

namespace SongsOfConquest.Common
{
	[Serializable]
	public class ComponentStatus
	{
		[LevelEditor("LevelEditor/ComponentStatus")]
		public ComponentStatusType Type;
		public bool IsEnabled => Type == ComponentStatusType.Enabled;
		
		[LevelEditor("LevelEditor/ComponentStatus/LocalizationKey")]
		[LevelEditorHideIf(nameof(Type), ComponentStatusType.Enabled)]
		public string LocalizationKey = string.Empty;
		
		[LevelEditor("LevelEditor/ComponentStatus/SoundKey")]
		[LevelEditorHideIf(nameof(Type), ComponentStatusType.Enabled)]
		public string SoundKey = string.Empty;
	}
}
