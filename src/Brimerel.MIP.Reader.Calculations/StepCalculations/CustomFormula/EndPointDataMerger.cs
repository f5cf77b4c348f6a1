/*
 * Merges end-point result items through DataMergerBase's row pairing. CanHandle accepts any item,
 * but AreMatchingItems rejects the pair unless both items are end-point items. Row checks depend
 * on the pairing: row-wise pairs must share a sample, and sample-wise pairs must share both
 * wavelengths.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Reader.Calculations.Extensions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula
{
    public class EndPointDataMerger : DataMergerBase
    {
        public EndPointDataMerger(Func<double, double, double> evaluator, ResultField leftField, ResultField rightField) : base(evaluator, leftField, rightField)
        {
        }

        public override bool CanHandle(ResultItem item)
        {
            // ResultItemMerger lists this merger last, so it takes every item that the kinetic and
            // spectral mergers decline.
            return true;
        }

        protected override ResultItem DoMerge(ResultItem leftItem, ResultItem rightItem, out string error)
        {
            error = null;
            var merged = new ResultItem
            {
                WavelengthInfo = new WavelengthInfo(),
                ResultData = new List<ResultRow>(Math.Max(leftItem.ResultData.Count, rightItem.ResultData.Count)),
            };

            merged.SetResultDataType(ResultDataType.Endpoint);

            // On failure the partly filled merged item is dropped, and an empty item with a fresh
            // WavelengthInfo is returned along with the error.
            if (!MergeRows(leftItem.ResultData, rightItem.ResultData, merged.ResultData, out error))
            {
                return new ResultItem { WavelengthInfo = new WavelengthInfo() };
            }

            return merged;
        }

        protected override bool AreMatchingItems(ResultItem item1, ResultItem item2, out string error)
        {
            error = null;

            if (!item1.IsEndPointItem() || !item2.IsEndPointItem())
            {
                error = Resources.Calculations.CustomFormulaDataTypeMismatch;
            }

            return string.IsNullOrEmpty(error);
        }

        protected override bool AreMatchingRows(ResultRow row1, ResultRow row2, EvaluationType type, out string error)
        {
            error = null;

            // Row-wise pairs are not checked for wavelength, and sample-wise pairs are not checked
            // for sample, because in that mode one side is the same sample for every group.
            if(type == EvaluationType.RowWise)
            {
                if (row1.Sample != row2.Sample)
                {
                    error = Resources.Calculations.CustomFormulaSampleMismatch;
                }
            }
            else if (row1.EmissionWavelength != row2.EmissionWavelength
                || row1.ExcitationWavelength != row2.ExcitationWavelength)
            {
                error = Resources.Calculations.CustomFormulaWavelengthPairMismatch;
            }

            return string.IsNullOrEmpty(error);
        }
    }
}
