/*
 * Shared ambient audio base. The key lives in the overridable data, and setting it through
 * AudioKey fires OnAudioKeyChanged when a callback is assigned.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure 
{
	public abstract class CommonAmbientAudioComponent : AbstractAdventureMapEntityComponent<AmbientAudioComponentOverridableData, EmptyMapEntityComponentStaticData, IAmbientAudioComponent>, IAmbientAudioComponent
	{
		public Action OnAudioKeyChanged { get; set; } = null;

		/// <summary>
		/// Writing OverridableData.AudioKey directly bypasses the callback.
		/// </summary>
		public string AudioKey
		{
			get => OverridableData.AudioKey;
			set {
				OverridableData.AudioKey = value;
				OnAudioKeyChanged?.Invoke();
			}
		}
	}
}
