/*
 * Holds two row-level merge routines that bypass DataMergerBase's pairing: one applies a row
 * across a cloned item, and the other combines exactly two rows. Both apply the evaluator to the
 * chosen field of each row and OR together the disabled and saturated flags. Both replace the
 * value with NaN when the resulting row fails IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.Extensions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula
{
    public static class MergeUtils
    {
        public static ResultItem CloneAndEvaluate(ResultItem left, ResultItem right, ResultField leftField, ResultField rightField, Func<double, double, double> evaluator, ResultItem toBeCloned)
        {
            ResultItem merged = toBeCloned.CloneWithoutValues();

            // Example: left with 96 rows and right with 1 gives count 96. Each left row i is
            // combined with right row 0, because an index beyond the shorter side falls back to
            // that side's first row.
            int count = Math.Max(left.ResultData.Count, right.ResultData.Count);

            // If either side is empty nothing is evaluated, and the clone is returned as
            // CloneWithoutValues produced it, with only the data type set.
            if (Math.Min(left.ResultData.Count, right.ResultData.Count) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    ResultRow leftRow = i < left.ResultData.Count ? left.ResultData[i] : left.ResultData[0];
                    ResultRow rightRow = i < right.ResultData.Count ? right.ResultData[i] : right.ResultData[0];

                    // Writes into the clone's existing rows, so toBeCloned needs at least count
                    // rows; ResultItemMerger passes the longer item.
                    var mergedRow = merged.ResultData[i];

                    mergedRow.Disabled = leftRow.Disabled || rightRow.Disabled;
                    mergedRow.Saturated = leftRow.Saturated || rightRow.Saturated;
                    mergedRow.Value = new ÜberValue { Value = evaluator(leftRow.GetValue(leftField), rightRow.GetValue(rightField)) };

                    if (!mergedRow.IsValid())
                    {
                        mergedRow.Value.Value = double.NaN;
                    }
                }
            }

            merged.SetResultDataType(ResultDataType.Endpoint);

            return merged;
        }


        public static ResultRow MergeSingleRows(ResultRow leftRow, ResultRow rightRow, ResultField leftField, ResultField rightField, Func<double, double, double> evaluator, out string error)
        {
            error = null;

            // Each identifying field is kept only when both rows agree; otherwise it becomes null,
            // 0 or NaN. Wells match by Id and only when both are present. ResultId and
            // MeasurementTime always come from the left row.
            var merged = new ResultRow
            {
                Plate = leftRow.Plate == rightRow.Plate ? leftRow.Plate : null,
                SampleGroups = new List<SampleGroup>(),
                Sample = leftRow.Sample == rightRow.Sample ? leftRow.Sample : null,
                Replicate = leftRow.Replicate == rightRow.Replicate ? leftRow.Replicate : null,
                Iteration = leftRow.Iteration == rightRow.Iteration ? leftRow.Iteration : 0,
                ExcitationWavelength = leftRow.ExcitationWavelength == rightRow.ExcitationWavelength ? leftRow.ExcitationWavelength : 0,
                EmissionWavelength = leftRow.EmissionWavelength == rightRow.EmissionWavelength ? leftRow.EmissionWavelength : 0,
                Well = leftRow.Well != null && rightRow.Well != null && leftRow.Well.Id == rightRow.Well.Id ? leftRow.Well : null,
                ResultId = leftRow.ResultId,
                Disabled = leftRow.Disabled || rightRow.Disabled,
                Saturated = leftRow.Saturated || rightRow.Saturated,
                Concentration = leftRow.Sample == rightRow.Sample ? leftRow.Concentration : double.NaN,
                DilutionFactor = leftRow.Sample == rightRow.Sample ? leftRow.DilutionFactor : double.NaN,
                MeasurementTime = leftRow.MeasurementTime,
            };

            // Well coordinates are copied only when a common well was kept.
            if (merged.Well != null)
            {
                merged.WellPointX = leftRow.WellPointX == rightRow.WellPointX ? leftRow.WellPointX : 0;
                merged.WellPointY = leftRow.WellPointY == rightRow.WellPointY ? leftRow.WellPointY : 0;
            }

            merged.Value = new ÜberValue { Value = evaluator(leftRow.GetValue(leftField), rightRow.GetValue(rightField)) };

            if (!merged.IsValid())
            {
                merged.Value.Value = double.NaN;
            }

            return merged;
        }
    }
}
