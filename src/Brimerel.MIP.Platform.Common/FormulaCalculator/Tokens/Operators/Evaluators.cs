/*
 * Maps an operator type to the delegate that does its arithmetic: binary delegates on two numbers,
 * aggregation delegates that reduce a list to one number, and function delegates on one number.
 * The Has methods tell which kind an operator type is. Each Get method throws
 * NotSupportedException for a type outside its kind, so callers either check the kind first or let
 * the exception become an error operand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators
{
    /// <summary>
    /// The arithmetic behind the operators and functions, for the stock operators and their subclasses.
    /// </summary>
    public static class Evaluators
    {
        /// <summary>
        /// The evaluator of a binary operator. Comparisons and logical operators give 1 for true and 0 for false
        /// (a non-zero operand counts as true).
        /// </summary>
        public static Func<double, double, double> GetBinaryEvaluator(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.Add:
                    return (x, y) => x + y;
                case OperatorType.Subtract:
                    return (x, y) => x - y;
                case OperatorType.Multiply:
                    return (x, y) => x * y;
                case OperatorType.Divide:
                    // This is plain floating-point division, so dividing by zero gives infinity or
                    // NaN rather than an exception, e.g. 1 / 0 gives positive infinity and 0 / 0
                    // gives NaN.
                    return (x, y) => x / y;
                case OperatorType.Power:
                    return Math.Pow;
                case OperatorType.Greater:
                    // Comparisons return numbers so that they share the element-wise combining
                    // used by the arithmetic operators. BinaryOperator turns the 1 and 0 back into
                    // true and false.
                    return (x, y) => x > y ? 1 : 0;
                case OperatorType.GreaterOrEqual:
                    return (x, y) => x >= y ? 1 : 0;
                case OperatorType.Less:
                    return (x, y) => x < y ? 1 : 0;
                case OperatorType.LessOrEqual:
                    return (x, y) => x <= y ? 1 : 0;
                case OperatorType.Equal:
                    // The comparison is exact with no tolerance, so 0.1 + 0.2 = 0.3 gives 0, and
                    // NaN is never equal to anything, itself included.
                    return (x, y) => x == y ? 1 : 0;
                case OperatorType.NotEqual:
                    return (x, y) => x != y ? 1 : 0;
                case OperatorType.And:
                    // Any non-zero value counts as true, NaN included, since NaN != 0 holds.
                    return (x, y) => x != 0 && y != 0 ? 1 : 0;
                case OperatorType.Or:
                    return (x, y) => x != 0 || y != 0 ? 1 : 0;
                default:
                    throw new NotSupportedException($"No binary evaluator for {operatorType}");
            }
        }

        /// <summary>
        /// True when the operator turns many values into one.
        /// </summary>
        public static bool HasAggregationEvaluator(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.Average:
                case OperatorType.Sum:
                case OperatorType.StandardDeviation:
                case OperatorType.CoefficientOfVariation:
                case OperatorType.Min:
                case OperatorType.Max:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The evaluator of an aggregation. Empty input gives NaN (Sum gives 0);
        /// SD and CV need two values.
        /// </summary>
        public static Func<IList<double>, double> GetAggregationEvaluator(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.Average:
                    // Statistics.Average takes an array and returns NaN when there are no values.
                    return values => Statistics.Average(values.ToArray());
                case OperatorType.Sum:
                    // Enumerable.Sum of no values is 0, so an empty Sum gives 0 rather than NaN.
                    return values => values.Sum();
                case OperatorType.StandardDeviation:
                    return values => Statistics.StandardDeviation(values.ToList());
                case OperatorType.CoefficientOfVariation:
                    // The result is in percent, 100·SD/mean: values 9 and 11 have mean 10 and
                    // sample SD about 1.414, giving about 14.14. A zero mean gives NaN.
                    return values => Statistics.RSD(values.ToList());
                case OperatorType.Min:
                    // The empty check is needed because Enumerable.Min and Max throw on an empty
                    // sequence.
                    return values => values.Count == 0 ? double.NaN : values.Min();
                case OperatorType.Max:
                    return values => values.Count == 0 ? double.NaN : values.Max();
                default:
                    throw new NotSupportedException($"No aggregation evaluator for {operatorType}");
            }
        }

        /// <summary>
        /// True when the operator is a function applied to each value.
        /// </summary>
        public static bool HasFunctionEvaluator(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.Abs:
                case OperatorType.Sqrt:
                case OperatorType.Log:
                case OperatorType.Ln:
                case OperatorType.Exp:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The evaluator of a function applied to each value.
        /// </summary>
        public static Func<double, double> GetFunctionEvaluator(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.Abs:
                    return Math.Abs;
                case OperatorType.Sqrt:
                    return Math.Sqrt;
                case OperatorType.Log:
                    // Log is base 10 and Ln is natural. Both give NaN for negative input and
                    // negative infinity for 0, and Math.Sqrt likewise gives NaN for negative
                    // input.
                    return Math.Log10;
                case OperatorType.Ln:
                    return Math.Log;
                case OperatorType.Exp:
                    return Math.Exp;
                default:
                    throw new NotSupportedException($"No function evaluator for {operatorType}");
            }
        }
    }
}
