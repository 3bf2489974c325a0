using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
	public interface IEditableConsiderationProvider<in T>
	{
		/// <summary>
		/// Fills the option with considerations built from the given input.
		/// </summary>
		void Populate(IAiOption<IDecisionInput> option, IAiPool aiPool, T t1);
	}

	// T is input type of the action choice (e.g. what DecisionInput type does an Option want to work against)
	// C is the context type (e.g. is the context for this specific option the AdventureCommander state?)
	public interface IEditableConsideration<in T, in C> where T : class, IDecisionInput where C : class
	{
		void Populate(IAiOption<T> option, IAiPool pool, C context);
		/// <summary>
		/// Input is expected normalized; scale multiplies the result and defaults to one.
		/// </summary>
		UtilityCalculation Evaluate(float normalizedInput, IAiPool pool, float scale = 1f);
		float EvaluateScore(float score);
		float EvaluateMultiplier(float score);
	}
}
