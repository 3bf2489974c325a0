namespace SongsOfConquest.Client.Audio
{
	/// <summary>
	/// Sound event keys for one unit type; the killing-blow and killing-shot keys replace the
	/// normal attack keys on a lethal hit.
	/// </summary>
	public interface IAudioUnitDefinition
	{
		public string Hit { get; }
		public string Death { get; }
		public string MeleeAttack { get; }
		public string KillingBlowMeleeAttack { get; }
		public string RangedAttack { get; }
		public string KillingShotRangedAttack { get; }
		public string GetsTurn { get; }
		public string MovementStartedKey { get; }
		public string MovementStoppedKey { get; }
		/// <summary>
		/// Body and weapon types choose impact sounds, apart from the string keys above.
		/// </summary>
		public BodySoundType BodyType { get; }
		public AttackSoundType RangedWeapon { get; }
		public AttackSoundType MeleeWeapon { get; }
		/// <summary>
		/// Played when the unit gets its turn without coming from idle.
		/// </summary>
		public string Ready { get; }
	}
}
