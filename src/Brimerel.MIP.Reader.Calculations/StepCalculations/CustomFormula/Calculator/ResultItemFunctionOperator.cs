/*
 * Evaluates single-argument functions on result items. DoEvaluate tries three kinds in order and
 * returns the first non-null result; an operator type that fits none of them throws
 * NotSupportedException. Min and Max select one whole row. Aggregations reduce all row values to a
 * single row. Element-wise functions map every row to a new one. Min and Max are checked first, so
 * for them the chosen row keeps its own wavelengths instead of being reduced to a bare value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.DomainKnowledge;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator
{
    public class ResultItemFunctionOperator : FunctionOperator 
    {
        public ResultItemFunctionOperator(OperatorType operatorType, string symbol)
            :base(operatorType, symbol)
        {}

        protected override IOperand DoEvaluate(Stack<IOperand> operands)
        {
            // Each Try method returns null when the operator type is not of its kind.
            var operand = operands.Pop() as ResultItemOperand;

            var minMaxResult = TryMinMaxSearch(operand);

            if (minMaxResult != null)
            {
                return minMaxResult;
            }

            var aggregationResult = TryAggregation(operand);

            if (aggregationResult != null)
            {
                return aggregationResult;
            }

            var result = TryFunction(operand);

            if (result != null)
            {
                return result;
            }

            throw new NotSupportedException($"Evaluator not implemented for function '{Symbol}'");
        }

        private ResultItemOperand TryMinMaxSearch(ResultItemOperand operand)
        {
            if (OperatorType != OperatorType.Min && OperatorType != OperatorType.Max)
            {
                return null;
            }

            var result = new ResultItemOperand
            {
                ResultField = ResultField.NotDefined,
                ResultItem = operand.ResultItem.CloneWithoutData()
            };

            // Rows are sorted ascending by the operand's field. OrderBy is stable, so among tied
            // values Min takes the first tied row in data order and Max takes the last.
            var ordered = from x in operand.ResultItem.ResultData
                orderby x.GetValue(operand.ResultField)
                select x;

            ResultRow row;

            if (OperatorType == OperatorType.Min)
            {
                row = ordered.FirstOrDefault();
            }
            else
            {
                row = ordered.LastOrDefault();
            }

            // With no rows, the result is an empty clone of the input item. Otherwise it holds one
            // copy of the chosen row, made with cloneResultId set to false, marked non-kinetic,
            // with wavelength info narrowed to that row's excitation and emission pair.
            if (row != null)
            {
                result.ResultItem.ResultData.Add(row.CloneBase(cloneResultId: false));
                result.ResultItem.IsKinetic = false;
                result.ResultItem.WavelengthInfo =
                    new WavelengthInfo(row.ExcitationWavelength, row.EmissionWavelength);
            }

            return result;
        }

        private ResultItemOperand TryAggregation(ResultItemOperand operand)
        {
            if (!Evaluators.HasAggregationEvaluator(OperatorType))
            {
                return null;
            }

            var aggregator = Evaluators.GetAggregationEvaluator(OperatorType);
            var result = new ResultItemOperand
            {
                ResultField = ResultField.NotDefined,
                ResultItem = new ResultItem {WavelengthInfo = new WavelengthInfo()}
            };

            // The data type is set to SingleValue and then to SimpleData, so SimpleData is the
            // final type. The kinetic flag is left unchanged both times.
            result.ResultItem.SetResultDataType(ResultDataType.SingleValue, changeIsKineticFlag: false);
            result.ResultItem.SetResultDataType(ResultDataType.SimpleData, changeIsKineticFlag: false);

            // An empty input gives an item with no rows, and the aggregator is never called on an
            // empty list. For an averaging aggregator, rows with values 2, 4 and 6 give one row
            // holding 4.
            if (operand.ResultItem.ResultData.Count > 0)
            {
                var values = operand.ResultItem.ResultData
                                    .Select(x => x.GetValue(operand.ResultField))
                                    .ToList();
                var aggregatedValue = aggregator(values);
                var resultRow = operand.ResultItem.ResultData.CreateAggregatedRow(aggregatedValue);
                result.ResultItem.ResultData.Add(resultRow);
            }

            return result;
        }

        private ResultItemOperand TryFunction(ResultItemOperand operand)
        {
            if (!Evaluators.HasFunctionEvaluator(OperatorType))
            {
                return null;
            }

            var evaluator = Evaluators.GetFunctionEvaluator(OperatorType);
            var result = new ResultItemOperand
                              {
                                  ResultField = ResultField.NotDefined,
                                  ResultItem = operand.ResultItem.CloneWithoutData()
                              };

            // Each row is recalculated through Calculate with the operand's field and the
            // evaluator, so the output has one row per input row and keeps the input item's
            // metadata.
            result.ResultItem.ResultData = operand.ResultItem.ResultData
                                                  .Select(x => x.Calculate(operand.ResultField, evaluator))
                                                  .ToList();

            return result;
        }
    }

    public class ResultItemFunctionTokenizer : MIP.Platform.Common.FormulaCalculator.Tokenizer.FunctionTokenizer
    {
        /// <summary>
        /// Makes the base function tokenizer create result-item function operators.
        /// </summary>
        protected override FunctionOperator CreateFunctionOperator(OperatorType operatorType, string symbol)
        {
            return new ResultItemFunctionOperator(operatorType, symbol);
        }
    }
}
