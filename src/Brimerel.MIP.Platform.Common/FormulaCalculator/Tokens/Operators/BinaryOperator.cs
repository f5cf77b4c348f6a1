/*
 * Evaluates an infix operator on two array operands. It pops the left and right operands, fetches
 * the arithmetic from Evaluators, and uses Combine to pair the values. And and Or need truth
 * values, which are mapped to 1 and 0 for the shared arithmetic and then mapped back. Every other
 * operator needs numbers, and comparisons turn their 1/0 results into truth values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators
{
    /// <summary>
    /// An infix operator: arithmetic, comparison or logical.
    /// </summary>
    public class BinaryOperator : Operator
    {
        /// <summary>
        /// Creates the operator.
        /// </summary>
        public BinaryOperator(OperatorType operatorType, string symbol)
            : base(operatorType, symbol)
        {
        }

        /// <summary>
        /// Applies the operator element-wise; a side with one value is used for every value of the other side.
        /// </summary>
        protected override IOperand DoEvaluate(Stack<IOperand> operands)
        {
            // Evaluate pushes the arguments in reverse, so the first pop gives the left operand.
            // Swapping these pops would reverse Subtract, Divide, Power and the ordered
            // comparisons.
            var left = operands.Pop();
            var right = operands.Pop();
            // This is fetched before any type check, so an operator type with no binary arithmetic
            // throws here and Evaluate turns that into an error operand.
            var evaluator = Evaluators.GetBinaryEvaluator(this.OperatorType);

            if (this.OperatorType == OperatorType.And || this.OperatorType == OperatorType.Or)
            {
                var leftValues = this.RequireBoolean(left).Array.Select(x => x ? 1.0 : 0.0).ToList();
                var rightValues = this.RequireBoolean(right).Array.Select(x => x ? 1.0 : 0.0).ToList();
                return new BooleanOperand(this.Combine(leftValues, rightValues, evaluator).Select(x => x != 0), string.Empty);
            }

            var values = this.Combine(this.RequireNumber(left).Array, this.RequireNumber(right).Array, evaluator);

            switch (this.OperatorType)
            {
                case OperatorType.Greater:
                case OperatorType.GreaterOrEqual:
                case OperatorType.Less:
                case OperatorType.LessOrEqual:
                case OperatorType.Equal:
                case OperatorType.NotEqual:
                    return new BooleanOperand(values.Select(x => x != 0), string.Empty);
                default:
                    return new DoubleOperand(values, string.Empty);
            }
        }

        /// <summary>
        /// Equal counts are paired by index, so two single values give one result. Otherwise a
        /// one-value side is broadcast, e.g. [1, 2, 3] + [10] gives [11, 12, 13]. Two empty sides
        /// give an empty result, and counts such as 2 and 3 throw.
        /// </summary>
        private List<double> Combine(IList<double> left, IList<double> right, Func<double, double, double> evaluator)
        {
            if (left.Count == right.Count)
            {
                return left.Select((x, i) => evaluator(x, right[i])).ToList();
            }

            if (left.Count == 1)
            {
                return right.Select(x => evaluator(left[0], x)).ToList();
            }

            if (right.Count == 1)
            {
                return left.Select(x => evaluator(x, right[0])).ToList();
            }

            throw new InvalidOperationException(
                $"'{this.Symbol}' cannot combine {left.Count} values with {right.Count} values");
        }
    }
}
