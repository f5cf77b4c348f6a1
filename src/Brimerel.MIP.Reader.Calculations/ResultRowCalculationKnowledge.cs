/*
 * Builds derived result rows for calculation steps: one- and two-operand evaluations on a cloned
 * row, bare rows holding a number, and aggregated rows that summarize a list. Aggregation seeds
 * its row from the first input. It keeps only the identifying properties that every input shares,
 * and marks the row disabled or saturated if any input is. IsValid is the test that Calculate and
 * CreateAggregatedRow use to replace values with NaN. SortRows orders rows by plate, well and
 * wavelength when every row has a plate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public static class ResultRowCalculationKnowledge
    {
        public static ResultRow Calculate(this ResultRow row, ResultField field, Func<double, double> evaluator)
        {
            ResultRow clone = row.CloneBase(true);
            clone.EmissionWavelength = row.EmissionWavelength;
            clone.ExcitationWavelength = row.ExcitationWavelength;

            // The evaluator receives the chosen field of the source row; the clone only carries
            // the result and the wavelengths.
            double value = row.GetValue(field);
            double result = evaluator.Invoke(value);

            clone.Value = new ÜberValue { Value = result };
            // An infinite or NaN result, or a clone that is disabled or saturated, is stored as
            // NaN.
            if (!clone.IsValid())
            {
                clone.Value.Value = double.NaN;
            }

            return clone;
        }

        public static ResultRow Calculate(ResultRow rowToBeCloned, double leftValue, double rightValue, Func<double, double, double> evaluator)
        {
            ResultRow result = rowToBeCloned.CloneBase(true);
            result.EmissionWavelength = rowToBeCloned.EmissionWavelength;
            result.ExcitationWavelength = rowToBeCloned.ExcitationWavelength;
            // Both operands come from the caller, so the cloned row supplies only identity and
            // wavelengths, and the result is stored as computed.
            double value = evaluator.Invoke(leftValue, rightValue);
            result.Value = new ÜberValue { Value = value };

            return result;
        }

        public static ResultRow CreateResultRow(double value)
        {
            return new ResultRow
            {
                SampleGroups = new List<SampleGroup>(),
                Value = new ÜberValue { Value = value },
                ResultId = Guid.NewGuid()
            };
        }

        public static List<ResultRow> SortRows(this IEnumerable<ResultRow> rows)
        {
            // If any row lacks a plate, rows keep their incoming order instead of being sorted.
            if (rows.Any(x => x.Plate == null))
            {
                return rows.ToList();
            }

            // Order is plate number, then well row Y and column X (0 when there is no well), then
            // emission wavelength, excitation wavelength and iteration.
            return rows.OrderBy(x => x.Plate.PlateNumber)
                       .ThenBy(x => x.Well != null ? x.Well.WellLocationY : 0)
                       .ThenBy(x => x.Well != null ? x.Well.WellLocationX : 0)
                       .ThenBy(x => x.EmissionWavelength)
                       .ThenBy(x => x.ExcitationWavelength)
                       .ThenBy(x => x.Iteration)
                       .ToList();
        }

        public static ResultRow CreateAggregatedRow(this List<ResultRow> rows, double value)
        {
            ResultRow reference = rows.FirstOrDefault();
            if (reference == null)
            {
                // An empty list yields a bare row holding only the value, an empty SampleGroups
                // list and a new ResultId.
                return CreateResultRow(value);
            }

            ResultRow result = new ResultRow
            {
                SampleGroups = new List<SampleGroup>(),
                Value = new ÜberValue { Value = value },
                ResultId = Guid.NewGuid(),
                Plate = reference.Plate,
                Sample = reference.Sample,
                Replicate = reference.Replicate,
                Well = reference.Well,
                ExcitationWavelength = reference.ExcitationWavelength,
                EmissionWavelength = reference.EmissionWavelength,
                WellPointX = reference.WellPointX,
                WellPointY = reference.WellPointY,
                Disabled = reference.Disabled,
                Saturated = reference.Saturated
            };

            // The first row is also compared with itself, which changes nothing. For example,
            // inputs with emission 520 and 590 leave EmissionWavelength at 0.
            foreach (ResultRow row in rows)
            {
                UpdateMatchingRowProperties(row, ref result);
            }

            // A single disabled or saturated input, carried over by the loop, makes the aggregated
            // value NaN.
            if (!result.IsValid())
            {
                result.Value = new ÜberValue { Value = double.NaN };
            }

            return result;
        }

        public static bool IsValid(this ResultRow row)
        {
            return row != null
                && !row.Disabled
                && !row.Saturated
                && row.Value != null
                && !double.IsInfinity(row.Value.Value)
                && !double.IsNaN(row.Value.Value);
        }

        private static void UpdateMatchingRowProperties(ResultRow reference, ref ResultRow target)
        {
            // A property that differs from any row's value is reset to null or 0, and the guard
            // then keeps it reset; 0 also serves as "no common value" for the numeric fields.
            if (target.Plate != null && target.Plate != reference.Plate)
            {
                target.Plate = null;
            }
            if (target.Sample != null && target.Sample != reference.Sample)
            {
                target.Sample = null;
            }
            if (target.Replicate != null && target.Replicate != reference.Replicate)
            {
                target.Replicate = null;
            }
            if (target.Well != null && target.Well != reference.Well)
            {
                target.Well = null;
            }
            if (target.ExcitationWavelength != 0 && target.ExcitationWavelength != reference.ExcitationWavelength)
            {
                target.ExcitationWavelength = 0;
            }
            if (target.EmissionWavelength != 0 && target.EmissionWavelength != reference.EmissionWavelength)
            {
                target.EmissionWavelength = 0;
            }
            if (target.WellPointX != 0 && target.WellPointX != reference.WellPointX)
            {
                target.WellPointX = 0;
            }
            if (target.WellPointY != 0 && target.WellPointY != reference.WellPointY)
            {
                target.WellPointY = 0;
            }
            // These flags only ever move toward true, so the result is disabled or saturated if
            // any row is.
            if (reference.Disabled)
            {
                target.Disabled = true;
            }
            if (reference.Saturated)
            {
                target.Saturated = true;
            }
        }
    }
}
