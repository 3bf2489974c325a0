/*
 * Returns the fixed outcome stored in a test criterion, with a formula such as "Test: True".
 */
using UnityEngine.Scripting;

namespace Fennelia.Utilities.Criteria.Test
{
    [Preserve]
    public class Checker
    {
        public bool Check(Criteria criteria, out string formula)
        {
            formula = $"Test: {criteria.successful}";
            return criteria.successful;
        }
    }
}
