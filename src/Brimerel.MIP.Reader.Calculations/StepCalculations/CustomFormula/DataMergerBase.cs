/*
 * Merges two result items row by row into one item whose values come from applying a two-operand
 * evaluator to a chosen field of each side. Merge first asks the subclass whether the two items
 * are compatible, then hands them to the subclass's DoMerge, which calls MergeRows. MergeRows
 * either pairs rows by index or applies a single sample's rows to every sample and replicate of
 * the other side. Both paths ask the subclass's AreMatchingRows before computing a row. Rows are
 * appended to a list the caller supplies, so a failure can leave that list partly filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.Extensions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula
{
    public abstract class DataMergerBase : IDataMerger
    {
        /// <summary>
        /// Tells AreMatchingRows which pairing is in use, so subclasses can skip the sample check
        /// when one side is a single sample applied to many.
        /// </summary>
        protected enum EvaluationType
        {
            RowWise,
            SampleWise
        }

        /// <summary>
        /// Records which side held the single sample. The single-sample list is always passed
        /// first, so this keeps the operands in their original left and right order for
        /// non-commutative formulas such as subtraction.
        /// </summary>
        protected enum EvaluationDirection
        {
            LeftToRight,
            RightToLeft
        }

        public abstract bool CanHandle(ResultItem item);
        protected abstract ResultItem DoMerge(ResultItem leftItem, ResultItem rightItem, out string error);
        protected abstract bool AreMatchingItems(ResultItem item1, ResultItem item2, out string error);
        protected abstract bool AreMatchingRows(ResultRow row1, ResultRow row2, EvaluationType type, out string error);

        public DataMergerBase(Func<double, double, double> evaluator, ResultField leftField, ResultField rightField)
        {
            Evaluator = evaluator;
            LeftField = leftField;
            RightField = rightField;
        }

        public Func<double, double, double> Evaluator { get; private set; }
        public ResultField LeftField { get; private set; }
        public ResultField RightField { get; private set; }

        public ResultItem Merge(ResultItem leftItem, ResultItem rightItem, out string error)
        {
            error = null;

            // A false result returns null, with error set by the subclass, and DoMerge is never
            // called.
            if (!AreMatchingItems(leftItem, rightItem, out error))
            {
                return null;
            }

            return DoMerge(leftItem, rightItem, out error);
        }

        protected bool MergeRows(List<ResultRow> leftRows, List<ResultRow> rightRows, List<ResultRow> merged, out string error)
        {
            error = null;

            // The left side is checked first, so when both sides are a single sample the left one
            // is applied to the right. Empty lists never count as single-sample and fall through
            // to the row-wise path.
            if (AreFromSingleSample(leftRows))
            {
                return DoSampleWiseMerge(leftRows, rightRows, EvaluationDirection.LeftToRight, merged, out error);
            }

            if (AreFromSingleSample(rightRows))
            {
                return DoSampleWiseMerge(rightRows, leftRows, EvaluationDirection.RightToLeft, merged, out error);
            }

            return DoRowWiseMerge(leftRows, rightRows, merged, out error);
        }

        private ResultRow MergeSingleRowsRowWise(ResultRow leftRow, ResultRow rightRow, out string error)
        {
            if (!AreMatchingRows(leftRow, rightRow, EvaluationType.RowWise, out error))
            {
                return null;
            }

            return MergeUtils.MergeSingleRows(leftRow, rightRow, LeftField, RightField, Evaluator, out error);
        }

        private bool DoRowWiseMerge(List<ResultRow> leftRows, List<ResultRow> rightRows, List<ResultRow> merged, out string error)
        {
            error = null;

            // Rows are paired purely by position, so both lists need the same count and order; two
            // empty lists merge to nothing and succeed.
            if (leftRows.Count() != rightRows.Count())
            {
                error = Resources.Calculations.CustomFormulaMismatchingDimensions;
                return false;
            }

            for (int i = 0; i < leftRows.Count; i++)
            {
                ResultRow row = MergeSingleRowsRowWise(leftRows[i], rightRows[i], out error);
                // Stops at the first mismatching pair; rows already added stay in merged.
                if(!string.IsNullOrEmpty(error))
                {
                    break;
                }
                merged.Add(row);
            }

            return string.IsNullOrEmpty(error);
        }

        private bool DoSampleWiseMerge(List<ResultRow> singleSampleRows, List<ResultRow> rows, EvaluationDirection direction, List<ResultRow> merged, out string error)
        {
            error = null;

            // Example: the single side has 3 rows, and the other side holds samples A and B with
            // two replicates of 3 rows each. That gives four groups of 3, each paired index by
            // index with the single rows, for 12 merged rows.
            var rowsBySample = rows.GroupBy(x => x.Sample);

            foreach(var group in rowsBySample)
            {
                var replicateGroups = group.GroupBy(x => x.Replicate);
                foreach(var repGroup in replicateGroups)
                {
                    var replicateRows = repGroup.ToList();

                    if (singleSampleRows.Count != replicateRows.Count)
                    {
                        error = Resources.Calculations.CustomFormulaMismatchingDimensions;
                        return false;
                    }

                    for(int i = 0; i < replicateRows.Count; i++ )
                    {
                        var ithRow = replicateRows[i];
                        ResultRow leftRow = direction == EvaluationDirection.LeftToRight ? singleSampleRows[i] : ithRow;
                        ResultRow rightRow = direction == EvaluationDirection.LeftToRight ? ithRow : singleSampleRows[i];

                        if (!AreMatchingRows(leftRow, rightRow, EvaluationType.SampleWise, out error))
                        {
                            return false;
                        }

                        // The row from the many-sample side is always the first argument,
                        // whichever direction applies.
                        ResultRow row = ResultRowCalculationKnowledge.Calculate(ithRow, leftRow.GetValue(LeftField), rightRow.GetValue(RightField), Evaluator);
                        merged.Add(row);
                    }
                }
            }

            return true;
        }

        private bool AreFromSingleSample
            (List<ResultRow> rows)
        {
            ResultRow first = rows.FirstOrDefault();

            if(first == null)
            {
                return false;
            }

            // Rows count as one sample only if every row has the same Sample and Replicate as the
            // first, compared with ==.
            return rows.All(x => x.Sample == first.Sample && x.Replicate == first.Replicate);
        }
    }
}
