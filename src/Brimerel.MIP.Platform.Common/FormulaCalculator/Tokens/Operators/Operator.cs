using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators
{
    /// <summary>
    /// Base class of the evaluable operators: unary, binary and function.
    /// </summary>
    public abstract class Operator : IToken
    {
        /// <summary>
        /// Creates the operator.
        /// </summary>
        protected Operator(OperatorType operatorType, string symbol)
        {
            this.OperatorType = operatorType;
            this.Symbol = symbol ?? string.Empty;
        }

        /// <summary>
        /// What the operator does.
        /// </summary>
        public OperatorType OperatorType { get; }

        /// <summary>
        /// The text the operator was created from.
        /// </summary>
        public string Symbol { get; }

        /// <summary>
        /// Computes the result. The stack holds this operator's operands only, the leftmost on top:
        /// pop the left operand first. Every operand must be popped.
        /// </summary>
        protected abstract IOperand DoEvaluate(Stack<IOperand> operands);

        /// <summary>
        /// Runs <see cref="DoEvaluate"/> on the arguments (given left to right) and turns
        /// exceptions, a missing result and unused arguments into an error operand.
        /// </summary>
        internal IOperand Evaluate(IList<IOperand> arguments)
        {
            var operands = new Stack<IOperand>();
            for (int i = arguments.Count - 1; i >= 0; i--)
            {
                operands.Push(arguments[i]);
            }

            IOperand result;
            try
            {
                result = this.DoEvaluate(operands);
            }
            catch (Exception ex)
            {
                return Operand.ErrorOperand(ex.Message);
            }

            if (result == null)
            {
                return Operand.ErrorOperand($"'{this.Symbol}' gave no result");
            }

            if (!result.HasError && operands.Count > 0)
            {
                return Operand.ErrorOperand($"Too many arguments for '{this.Symbol}'");
            }

            return result;
        }

        /// <summary>
        /// Returns the operand as a number operand, or throws naming this operator.
        /// </summary>
        private protected DoubleOperand RequireNumber(IOperand operand)
        {
            var number = operand as DoubleOperand;
            if (number == null)
            {
                throw new InvalidOperationException($"'{this.Symbol}' needs a number, but got '{operand?.Symbol}'");
            }

            return number;
        }

        /// <summary>
        /// Returns the operand as a boolean operand, or throws naming this operator.
        /// </summary>
        private protected BooleanOperand RequireBoolean(IOperand operand)
        {
            var boolean = operand as BooleanOperand;
            if (boolean == null)
            {
                throw new InvalidOperationException($"'{this.Symbol}' needs true or false, but got '{operand?.Symbol}'");
            }

            return boolean;
        }
    }
}
