using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Supplies the options a reasoner weighs for a context.
    /// </summary>
    public interface IAiOptionProvider<in T>
    {
        Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(T context);
    }
}
