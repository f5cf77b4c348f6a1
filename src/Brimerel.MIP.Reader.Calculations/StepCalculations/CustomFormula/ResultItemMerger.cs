/*
 * Combines two result items with a formula by choosing a strategy from the row counts, then sorts
 * the result. Two single rows are merged directly, and a single row is applied over a larger item.
 * Every other case goes to the first type-specific merger that accepts the left item. Errors come
 * back through the out parameter, and a null result means a type-specific merger rejected the
 * pair.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.Extensions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula
{
    public class ResultItemMerger : IDataMerger
    {
        public ResultItemMerger(Func<double, double, double> evaluator, ResultField leftField, ResultField rightField)
        {
            Evaluator = evaluator;
            LeftField = leftField;
            RightField = rightField;

            // Order matters because TryDataMergers takes the first merger whose CanHandle accepts
            // the left item. A kinetic item goes to the kinetic merger even if it is also
            // spectral, and is then rejected there as unsupported. The end-point merger accepts
            // anything left over.
            _mergers = new List<IDataMerger>
            {
                new KineticDataMerger(evaluator, leftField, rightField),
                new SpectralDataMerger(evaluator, leftField, rightField),
                new EndPointDataMerger(evaluator, leftField, rightField)
            };
        }

        public Func<double, double, double> Evaluator { get; private set; }
        public ResultField LeftField { get; private set; }
        public ResultField RightField { get; private set; }

        private List<IDataMerger> _mergers;

        public bool CanHandle(ResultItem item)
        {
            return true;
        }

        public ResultItem Merge(ResultItem leftItem, ResultItem rightItem, out string error)
        {
            error = null;
            leftItem.ValidateResultItem();
            rightItem.ValidateResultItem();

            var leftCount = leftItem.ResultData.Count;
            var rightCount = rightItem.ResultData.Count;

            ResultItem merged = null;

            // Example: left 96 rows and right 1 row takes the second branch, with the left item as
            // the template. Left 0 rows and right 1 row matches no count branch and goes to the
            // type-specific mergers.
            if (leftCount == 1 && rightCount == 1)
            {
                merged = EvaluateSingleRows(leftItem, rightItem, out error);
            }
            else if (rightCount == 1 && leftCount > rightCount)
            {
                merged = CloneAndEvaluate(leftItem, rightItem, leftItem);
            }
            else if (leftCount == 1 && rightCount > leftCount)
            {
                merged = CloneAndEvaluate(leftItem, rightItem, rightItem);
            }
            else
            {
                merged = TryDataMergers(leftItem, rightItem, out error);
            }

            // Sorting is skipped when a type-specific merger returned null after rejecting the
            // pair.
            if (merged != null)
            {
                merged.ResultData = merged.GetSortedData();
            }

            return merged;
        }

        public ResultItem CloneAndEvaluate(ResultItem left, ResultItem right, ResultItem toBeCloned)
        {
            return MergeUtils.CloneAndEvaluate(left, right, LeftField, RightField, Evaluator, toBeCloned);
        }

        private ResultItem TryDataMergers(ResultItem leftItem, ResultItem rightItem, out string error)
        {
            foreach (var merger in _mergers)
            {
                if (merger.CanHandle(leftItem))
                {
                    return merger.Merge(leftItem, rightItem, out error);
                }
            }
            throw new Exception("Failed to merge result data");
        }

        private ResultItem EvaluateSingleRows(ResultItem left, ResultItem right, out string error)
        {
            var leftRow = left.ResultData[0];
            var rightRow = right.ResultData[0];

            var evaluatedRow = MergeUtils.MergeSingleRows(leftRow, rightRow, LeftField, RightField, Evaluator, out error);

            var merged = new ResultItem { WavelengthInfo = new WavelengthInfo() };
            merged.ResultData = new List<ResultRow> { evaluatedRow };

            merged.SetResultDataType(ResultDataType.Endpoint);

            return merged;
        }


    }
}
