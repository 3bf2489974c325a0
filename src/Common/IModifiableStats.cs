namespace SongsOfConquest.Common
{
	/// <summary>
	/// The final value combines OriginalValue with the flat ValueModifier and the PercentModifier.
	/// </summary>
	public interface IModifiableStats<T> : IPurgeModifiableStats
	{
		T OriginalValue { get; }

		/// <summary>
		/// Additional increase/decrease modifier based on flat value. Get the final value with GetValue().
		/// </summary>
		T ValueModifier { get; set; }

		/// <summary>
		/// Additional increase/decrease modifier based on percent value. Get the final value with GetValue().
		/// </summary>
		float PercentModifier { get; set; }

		/// <summary>
		/// Replaces the value outright rather than adding a modifier.
		/// </summary>
		void Overwrite(T value);

		T GetValue();
		/// <summary>
		/// The unrestricted value may differ from GetValue where GetValue applies limits.
		/// </summary>
		T GetUnrestrictedValue();
	}

	public interface IMinMaxModifiableStats<T> : IModifiableStats<T>, IPurgeModifiableStats
	{
		/// <summary>
		/// Min and max bounds take int even when T is another type.
		/// </summary>
		void OverwriteMinValue(int value);

		void OverwriteMaxValue(int value);
	}
}
