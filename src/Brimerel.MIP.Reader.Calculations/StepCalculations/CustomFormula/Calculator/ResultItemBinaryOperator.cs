/*
 * Evaluates binary operators in formulas whose operands are result items. DoEvaluate pops two
 * operands and gets the numeric evaluator for the operator type. ResultItemMerger then either
 * applies a constant to every row of the other side, or merges two data sets. The tokenizer
 * subclass makes the base binary tokenizer produce this operator.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.DomainKnowledge;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator
{
    public class ResultItemBinaryOperator : BinaryOperator
    {
        public ResultItemBinaryOperator(OperatorType operatorType, string symbol) 
            : base(operatorType, symbol)
        {
        }

        protected override IOperand DoEvaluate(Stack<IOperand> operands)
        {
            // The top of the stack is used as the left operand and the next one as the right.
            // Swapping these pops would reverse non-commutative operators such as a - b.
            var left = operands.Pop() as ResultItemOperand;
            var right = operands.Pop() as ResultItemOperand;

            // The result is a plain number only when both inputs are. The placeholder ResultItem
            // is replaced by the merge result below.
            var result = new ResultItemOperand
                         {
                             ResultField = ResultField.NotDefined,            
                             ResultItem = new ResultItem {WavelengthInfo = new WavelengthInfo ()},
                             IsPlainNumber = left.IsPlainNumber && right.IsPlainNumber
                         };
            string error;
            var evaluator = Evaluators.GetBinaryEvaluator(OperatorType);


            result.ResultItem = Merge(left, right, evaluator, out error);

            // A null merge result or a non-empty error is carried in the operand's Error instead
            // of being thrown. Both branches return the same operand.
            if (result.ResultItem == null || !String.IsNullOrEmpty(error))
            {
                result.Error = error;
                return result;
            }

            return result;
        }


        private ResultItem Merge(ResultItemOperand left,
            ResultItemOperand right,
            Func<Double, Double, Double> evaluator,
            out string error)
        {
            error = null;
            ResultItem result = null;
            var merger = new ResultItemMerger(evaluator, left.ResultField, right.ResultField);

            // When one side is a constant, the other side's item is the clone template, so number
            // + data set keeps the data set's rows and metadata. When both sides are numbers, the
            // right item is the template.
            if (left.IsPlainNumber || right.IsPlainNumber)
            {
                var itemToClone = left.IsPlainNumber ? right.ResultItem : left.ResultItem;
                result = merger.CloneAndEvaluate(left.ResultItem, right.ResultItem, itemToClone);
            }
            else
            {
                // Only this path can report an error through the out parameter. On the constant
                // path error stays null.
                result = merger.Merge(left.ResultItem, right.ResultItem, out error);
            }

            return result;
        }

    }

    public class ResultItemBinaryOperatorTokenizer : MIP.Platform.Common.FormulaCalculator.Tokenizer.BinaryOperatorTokenizer
    {
        /// <summary>
        /// Makes the base tokenizer create result-item operators instead of its default ones.
        /// </summary>
        protected override BinaryOperator CreateBinaryOperator(OperatorType operatorType, string symbol)
        {
            return new ResultItemBinaryOperator(operatorType, symbol);
        }
    }
}
