using SongsOfConquest.Common;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// The normalized value is the level times 0.125, so there are nine steps from 0 to 1.
    /// </summary>
    public enum ThreatLevel
    {
	    /// <summary>
	    ///     0.0f
	    /// </summary>
		Insignificant = 0,
        /// <summary>
		///     0.125f
		/// </summary>
		Simple = 1,
        /// <summary>
		///     0.25f
		/// </summary>
		Fair = 2,
        /// <summary>
		///     0.375f
		/// </summary>
		Risky = 3,
        /// <summary>
		///     0.5f
		/// </summary>
		Worthy = 4,
        /// <summary>
		///     0.625f
		/// </summary>
		Challenging = 5,
        /// <summary>
		///     0.75f
		/// </summary>
		Overwhelming = 6,
        /// <summary>
		///     0.875f
		/// </summary>
		Deadly = 7,
        /// <summary>
		///     1.0f
		/// </summary>
		Futile = 8
    }
}
