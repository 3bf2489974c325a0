using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
	/// <summary>
	/// Provides access to all NamedIndex (key/value) based objects within the ai config.
	/// </summary>
	public interface IAiFactoryCollection
	{
		/// <summary>
		/// Each factory builds one kind of named utility AI object from the config.
		/// </summary>
		IGenericFactory<IAiConsideration> Consideration { get; }
		IGenericFactory<IAiAction> Action { get; }
		IGenericFactory<IAiOption<IDecisionInput>> Option { get; }
		IGenericFactory<IAiNeedCalculator> Calculator	{ get; }
	}
}
