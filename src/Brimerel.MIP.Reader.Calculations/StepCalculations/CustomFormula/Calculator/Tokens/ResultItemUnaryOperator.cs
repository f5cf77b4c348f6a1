/*
 * Applies a unary sign to a result-item operand. A Negative operator negates the value in every
 * row, and any other operator type keeps the value. Both cases produce a copy of the operand's
 * item with recalculated rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.DomainKnowledge;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator.Tokens
{
    public class ResultItemUnaryOperator : UnaryOperator
    {
        public ResultItemUnaryOperator(OperatorType operatorType, string symbol)
            : base (operatorType, symbol)
        {}

        protected override IOperand DoEvaluate(Stack<IOperand> operands)
        {
            Func<double, double> evaluator;

            var operand = operands.Pop() as ResultItemOperand;
            var result = new ResultItemOperand
            {
                ResultField = ResultField.NotDefined
            };

            // Negating an operand whose rows hold 3 and -1.5 gives rows holding -3 and 1.5.
            if (OperatorType == OperatorType.Negative)
            {
                evaluator = x => -x;
            }
            else
            {
                evaluator = x => x;
            }

            // The input item's metadata is copied without its data, and each row is rebuilt
            // through Calculate from the operand's field, giving one row per input row with
            // ResultField NotDefined.
            result.ResultItem = operand.ResultItem.CloneWithoutData();
            result.ResultItem.ResultData = operand.ResultItem.ResultData
                                                  .Select(x => x.Calculate(operand.ResultField, evaluator))
                                                  .ToList();
            
            return result;
        }
    }
}
