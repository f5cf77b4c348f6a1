using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators
{
    /// <summary>
    /// A prefix operator with one operand: <c>+</c>, <c>-</c> or <c>!</c>.
    /// </summary>
    public class UnaryOperator : Operator
    {
        /// <summary>
        /// Creates the operator.
        /// </summary>
        public UnaryOperator(OperatorType operatorType, string symbol)
            : base(operatorType, symbol)
        {
        }

        /// <summary>
        /// Applies the operator to every value of the operand.
        /// </summary>
        protected override IOperand DoEvaluate(Stack<IOperand> operands)
        {
            var operand = operands.Pop();

            switch (this.OperatorType)
            {
                case OperatorType.Positive:
                    return new DoubleOperand(this.RequireNumber(operand).Array, string.Empty);
                case OperatorType.Negative:
                    return new DoubleOperand(this.RequireNumber(operand).Array.Select(x => -x), string.Empty);
                case OperatorType.Not:
                    return new BooleanOperand(this.RequireBoolean(operand).Array.Select(x => !x), string.Empty);
                default:
                    throw new NotSupportedException($"'{this.Symbol}' is not a unary operator");
            }
        }
    }
}
