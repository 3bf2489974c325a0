/*
 * Evaluates one Comparisons operator against two arbitrary objects and returns both the boolean
 * outcome and a readable formula. A null operand short-circuits to false, with a message naming
 * which side was null. Equality tries numbers first, within a small tolerance, then booleans, then
 * string text, then object Equals. Ordering operators parse both sides as invariant-culture floats
 * and treat unparsable text as 0. The formula always prints the parsed floats, so a non-numeric
 * operand shows as 0 even when the equality path compared its text.
 */
using System;
using System.Globalization;

namespace Fennelia.Utilities.Criteria
{
    public static class ComparisonsExtensions
    {
        public static bool Compare(this Comparisons comparison, object valueA, object valueB, out string formula)
        {
            bool Check()
            {
                switch (comparison)
                {
                    case Comparisons.Equals:
                        return CheckEquals();
                    case Comparisons.NotEqual:
                        return !CheckEquals();
                    case Comparisons.Less:
                        return A() < B();
                    case Comparisons.LessOrEqual:
                        return A() <= B();
                    case Comparisons.Greater:
                        return A() > B();
                    case Comparisons.GreaterOrEqual:
                        return A() >= B();
                    default:
                        // Each new Comparisons member needs a case here and in GetFormula, or both
                        // switches throw.
                        throw new NotImplementedException($"Missing implementation for comparison: {comparison}");
                }
            }

            string GetFormula()
            {
                switch (comparison)
                {
                    case Comparisons.Equals:
                        return "==";
                    case Comparisons.NotEqual:
                        return "!=";
                    case Comparisons.Less:
                        return "<";
                    case Comparisons.LessOrEqual:
                        return "<=";
                    case Comparisons.Greater:
                        return ">";
                    case Comparisons.GreaterOrEqual:
                        return ">=";
                    default:
                        throw new NotImplementedException($"Missing implementation for comparison: {comparison}");
                }
            }

            bool CheckEquals()
            {
                // This parse uses the invariant culture, like Parse below, so equality and
                // ordering comparisons read the same text the same way.
                var aIsNumber = float.TryParse(Convert.ToString(valueA, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var a);
                var bIsNumber = float.TryParse(Convert.ToString(valueB, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var b);
                // A number on only one side is never equal: 5 against "five" returns false before
                // the bool or string checks run.
                if (aIsNumber != bIsNumber)
                {
                    return false;
                }

                if (aIsNumber)
                {
                    // Floats are compared with a tolerance rather than ==, so 1.000001 and 1
                    // differ by 0.000001 and count as equal.
                    return Math.Abs(a - b) < 0.00001f;
                }

                // Both sides are parsed from their ToString text, so a bool true and the string
                // "true" compare equal.
                var aIsBool = bool.TryParse(valueA.ToString(), out var aBool);
                var bIsBool = bool.TryParse(valueB.ToString(), out var bBool);
                if (aIsBool && bIsBool)
                {
                    return aBool == bBool;
                }

                // Text comparison applies only when both operands are strings; mixed non-numeric
                // types fall through to Equals.
                if (valueA is string && valueB is string)
                {
                    return valueA.ToString() == valueB.ToString();
                }

                return valueA.Equals(valueB);
            }

            // Unparsable text becomes 0, so Less with "abc" against "1" compares 0 < 1 and returns
            // true.
            float Parse(string value) => float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0f;

            float A() => Parse(Convert.ToString(valueA, CultureInfo.InvariantCulture));

            float B() => Parse(Convert.ToString(valueB, CultureInfo.InvariantCulture));

            // The null checks must run before Check, because CheckEquals calls ToString and Equals
            // on both values.
            if (valueA == null)
            {
                formula = "valueA was null";
                return false;
            }
            
           if (valueB == null)
            {
                formula = "valueB was null";
                return false;
            }
            
            var result = Check();
            // For operands 3 and "2" under GreaterOrEqual, the formula reads "3 >= 2 = True".
            formula = $"{A()} {GetFormula()} {B()} = {result}";
            
            return result;
        }
    }
}
