/*
 * Decision input that can also look up a TValue by a TKey.
 */
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
	public interface IDecisionInput<TKey, TValue> : IDecisionInput
	{
		TValue Get(TKey key);
	}
}
