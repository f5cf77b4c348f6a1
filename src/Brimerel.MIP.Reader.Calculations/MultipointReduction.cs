/*
 * Reduces several measurement points per well to one result per well and wavelength pair. Rows are
 * grouped first by emission and excitation wavelength, then by well id, and each group yields at
 * most one row in Item.ResultData, chosen by CalculationType. Parents with kinetic or spectral
 * data are refused with a validation error and false. Any other CalculationType throws an
 * ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    /// <summary>
    /// Condenses multiple results from one well into one single well result.
    /// </summary>
    public class MultipointReduction : ReductionBase
    {
        /// <summary>
        /// Calculates this instance.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="targetItem"></param>
        /// <returns></returns>
        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            // Errors and previous results are cleared first so that a refused or repeated call
            // leaves no stale rows behind.
            Errors.Clear();
            Item.ResultData.Clear();

            // The combined case is checked before the single kinetic and spectral checks, so data
            // that is both gets its own message rather than only the kinetic one.
            if (ParentItem.IsKinetic && ParentItem.IsSpectral)
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Calculation,
                    Severity = Severity.Error,
                    Message = Resources.Calculations.KineticSpectralDataNotSupported,
                    Property = string.Empty,
                    StepId = Step.Id
                });

                return false;
            }

            if (ParentItem.IsKinetic)
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Calculation,
                    Severity = Severity.Error,
                    Message = Resources.Calculations.KineticDataNotSupported,
                    Property = string.Empty,
                    StepId = Step.Id
                });

                return false;
            }

            if (ParentItem.IsSpectral)
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Calculation,
                    Severity = Severity.Error,
                    Message = Resources.Calculations.SpectralDataNotSupported,
                    Property = string.Empty,
                    StepId = Step.Id
                });

                return false;
            }

            // The anonymous-type key compares both wavelengths by value, so rows with the same
            // emission but a different excitation wavelength form separate groups.
            foreach (var wavelength in rows.GroupBy(row => new { emWl = row.EmissionWavelength, exWl = row.ExcitationWavelength }))
            {
                foreach (var well in wavelength.GroupBy(r => r.Well.Id))
                {
                    // get a "representative" row
                    var firstRow = well.OrderBy(r => r.WellPointX).First();
                    // The point with the smallest WellPointX supplies the well, wavelengths and
                    // unit for the result, while its value is replaced by a fresh ÜberValue below.
                    var newRow = firstRow.Clone(true);
                    newRow.ExcitationWavelength = firstRow.ExcitationWavelength;
                    newRow.EmissionWavelength = firstRow.EmissionWavelength;
                    newRow.Value = new ÜberValue
                    {
                        ResultValueType = ResultValueTypes.Value,
                        Unit = firstRow.Value.Unit
                    };

                    // The result counts as disabled only when every point is disabled; with three
                    // points and one still enabled, it stays enabled.
                    bool isDisabled = well.All(r => r.Disabled);

                    // Only points that are neither saturated nor disabled and whose value is not
                    // NaN take part in any calculation, so one saturated point does not spoil the
                    // well result.
                    var computableRows = well.Where(r => r.Saturated == false && r.Disabled == false && !Double.IsNaN(r.Value.Value));
                    var values = well.Where(r => r.Saturated == false && r.Disabled == false && !Double.IsNaN(r.Value.Value)).Select(r => r.Value.Value).ToList();

                    bool hasValues = values.Count() > 0;
                    bool hasComputableRows = computableRows.Count() > 0;

                    // calculation dependent result value sets
                    switch (CalculationType)
                    {
                        // When no point is usable, the average, sum and standard deviation cases
                        // still add a row, with NaN as its value.
                        case CalculationType.Average:
                            Item.SetResultDataType(ResultDataType.Double, false);
                            newRow.Value.Value = hasValues ? Statistics.Average(values.ToArray()) : double.NaN;
                            newRow.Saturated = false;
                            newRow.Disabled = isDisabled;
                            Item.ResultData.Add(newRow);
                            break;

                        case CalculationType.Sum:
                            Item.SetResultDataType(ResultDataType.Double, false);
                            newRow.Value.Value = hasValues ? values.Sum() : double.NaN;
                            newRow.Saturated = false;
                            newRow.Disabled = isDisabled;
                            Item.ResultData.Add(newRow);
                            break;

                        case CalculationType.StandardDeviation:
                            Item.SetResultDataType(ResultDataType.Double, false);
                            newRow.Value.Value = hasValues ? Statistics.StandardDeviation(values) : double.NaN;
                            newRow.Saturated = false;
                            newRow.Disabled = isDisabled;
                            Item.ResultData.Add(newRow);
                            break;

                        // Minimum and maximum add a clone of an existing point rather than a
                        // computed value, so the result type becomes a row reference, and nothing
                        // is added when no point is usable.
                        case CalculationType.MinimumReduction:
                            Item.SetResultDataType(ResultDataType.RowReference, false);
                            if (hasComputableRows)
                            {
                                // The tie-break on MeasurementTime picks the earliest point among
                                // equal minima.
                                var min = computableRows.OrderBy(row => row.Value.Value).ThenBy(row => row.MeasurementTime).First().Clone(false);
                                Item.ResultData.Add(min);
                            }

                            break;

                        case CalculationType.MaximumReduction:
                            Item.SetResultDataType(ResultDataType.RowReference, false);
                            if (hasComputableRows)
                            {
                                // Taking Last of the ascending order picks the largest value and,
                                // among equal maxima, the latest point; for values 3, 5 and 5
                                // measured at t1, t2 and t3, the point at t3 is returned.
                                var max = computableRows.OrderBy(row => row.Value.Value).ThenBy(row => row.MeasurementTime).Last().Clone(false);
                                Item.ResultData.Add(max);
                            }

                            break;

                        // Range is the spread of the usable values: 2, 7 and 4 give 7 − 2 = 5.
                        case CalculationType.Range:
                            Item.SetResultDataType(ResultDataType.Double, false);
                            newRow.Value.Value = hasValues ? (values.Max() - values.Min()) : double.NaN;
                            newRow.Saturated = false;
                            newRow.Disabled = isDisabled;
                            // Unlike the average, sum and standard deviation cases, range adds no
                            // NaN row when no point is usable.
                            if (hasValues)
                            {
                                Item.ResultData.Add(newRow);
                            }

                            break;

                        default:
                            throw new ApplicationException(string.Format(Resources.Calculations.CalculationTypeNotSupported, CalculationType.ToString()));
                    }
                }
            }

            // After reduction each well holds a single point, so the result item is no longer
            // marked as multipoint.
            Item.IsMultipoint = false;

            return true;
        }
    }
}
