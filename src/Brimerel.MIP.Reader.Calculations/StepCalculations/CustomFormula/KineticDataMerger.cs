/*
 * Merges kinetic result items through DataMergerBase's row pairing and requires both items to be
 * kinetic and neither to be spectral. Every row pair must belong to the same iteration, and
 * row-wise pairs must also share a sample; wavelengths are not compared. The merged item stays
 * flagged kinetic but gets the end-point data type.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Reader.Calculations.Extensions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula
{
    public class KineticDataMerger : DataMergerBase
    {
        public KineticDataMerger(Func<double, double, double> evaluator, ResultField leftField, ResultField rightField) : base(evaluator, leftField, rightField)
        {
        }

        public override bool CanHandle(ResultItem item)
        {
            // Only the left item is tested here; AreMatchingItems then rejects the pair if the
            // right item is not kinetic.
            return item.IsKinetic;
        }

        protected override ResultItem DoMerge(ResultItem leftItem, ResultItem rightItem, out string error)
        {
            error = null;
            var merged = new ResultItem
            {
                IsKinetic = true,
                ResultDataType = ResultDataType.Endpoint,
                WavelengthInfo = new WavelengthInfo(),
                ResultData = new List<ResultRow>(Math.Max(leftItem.ResultData.Count, rightItem.ResultData.Count)),
            };

            // On failure any rows already merged are discarded, and an empty item is returned with
            // the error.
            if (!MergeRows(leftItem.ResultData, rightItem.ResultData, merged.ResultData, out error))
            {
                return new ResultItem { WavelengthInfo = new WavelengthInfo() };
            }

            return merged;
        }

        protected override bool AreMatchingItems(ResultItem item1, ResultItem item2, out string error)
        {
            error = null;

            if (!item1.IsKinetic || !item2.IsKinetic)
            {
                error = Resources.Calculations.CustomFormulaDataTypeMismatch;
            }
            else if (item1.IsSpectral || item2.IsSpectral)
            {
                error = Resources.Calculations.CustomFormulaKineticSpectralNotSupported;
            }

            return string.IsNullOrEmpty(error);
        }

        protected override bool AreMatchingRows(ResultRow row1, ResultRow row2, EvaluationType type, out string error)
        {
            error = null;

            // The iteration check runs in both pairing modes. In a sample-wise merge, the single
            // sample must therefore cover the same iterations, in the same order, as every
            // replicate of the other side.
            if (row1.Iteration != row2.Iteration)
            {
                error = Resources.Calculations.CustomFormulaKineticIterationMismatch;
            }
            else if (type == EvaluationType.RowWise && row1.Sample != row2.Sample)
            {
                error = Resources.Calculations.CustomFormulaSampleMismatch;
            }

            return string.IsNullOrEmpty(error);
        }
    }
}
