using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators
{
    /// <summary>
    /// A named function with its arguments in parentheses, e.g. <c>AVG(A, B)</c> or <c>SQRT(A)</c>.
    /// </summary>
    public class FunctionOperator : Operator
    {
        /// <summary>
        /// Creates the function.
        /// </summary>
        public FunctionOperator(OperatorType operatorType, string symbol)
            : base(operatorType, symbol)
        {
        }

        /// <summary>
        /// An aggregation takes every value of every argument and gives one value;
        /// any other function takes one argument and is applied to each of its values.
        /// </summary>
        protected override IOperand DoEvaluate(Stack<IOperand> operands)
        {
            var arguments = new List<DoubleOperand>();
            while (operands.Count > 0)
            {
                arguments.Add(this.RequireNumber(operands.Pop()));
            }

            if (Evaluators.HasAggregationEvaluator(this.OperatorType))
            {
                var aggregator = Evaluators.GetAggregationEvaluator(this.OperatorType);
                var values = arguments.SelectMany(x => x.Array).ToList();
                return new DoubleOperand(new[] { aggregator(values) }, string.Empty);
            }

            if (Evaluators.HasFunctionEvaluator(this.OperatorType))
            {
                if (arguments.Count != 1)
                {
                    throw new InvalidOperationException($"'{this.Symbol}' takes one argument, not {arguments.Count}");
                }

                var evaluator = Evaluators.GetFunctionEvaluator(this.OperatorType);
                return new DoubleOperand(arguments[0].Array.Select(evaluator), string.Empty);
            }

            throw new NotSupportedException($"Evaluator not implemented for function '{this.Symbol}'");
        }
    }
}
