/*
 * Turns a list of measured rows into one summary row per sample and measurement dimension, holding
 * the mean, standard deviation and coefficient of variation of the usable values. Calculate first
 * rejects unsupported item kinds with a validation error. It then groups the parent item's rows by
 * iteration, wavelengths and well point, splits each group by sample, and reduces each sample to
 * an AverageRowSDCVResultRow added to the target item. DebugResultData lays those rows out in a
 * table sorted by sample name with extra AVG, SD and CV columns, so it expects the rows Calculate
 * produced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.Resources;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class AverageSDCV : CalculationBase
    {
        #region Initialization

        public override void Initialize()
        {
            base.Initialize();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the base parameter retrieval first, then calls SetResultDataType with false for the
        /// XRepeat and C data types on this item.
        /// </summary>
        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);
            AverageSDCVStep averageStep = (MIP.Reader.Domain.AverageSDCVStep)this.Step;

            this.Item.SetResultDataType(Domain.ResultDataType.XRepeat, false);
            this.Item.SetResultDataType(Domain.ResultDataType.C, false);
        }
        public override bool Calculate(List<ResultRow> sourceRows, ResultItem targetItem)
        {
            // Errors and previous output are cleared so a repeated call starts from nothing. Any
            // early return below leaves the target item empty and Errors holding exactly one
            // entry.
            this.Errors.Clear();
            targetItem.ResultData.Clear();

            // Each rejection adds one Calculation error tied to this step and returns false
            // without producing rows.
            if (this.Item.IsKinetic && this.Item.IsSpectral)
            {
                this.Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Calculation, Severity = Severity.Error, Message = Resources.Calculations.KineticSpectralDataNotSupported, Property = string.Empty, StepId = this.Step.Id });
                return false;
            }

            if (this.Item.IsMultipoint)
            {
                this.Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Calculation, Severity = Severity.Error, Message = Resources.Calculations.MultipointDataNotSupported, Property = string.Empty, StepId = this.Step.Id });
                return false;
            }

            // stop if source item is general data
            if (this.ParentItem.ResultDataType.HasFlag(Domain.ResultDataType.GeneralData))
            {
                this.Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Calculation, Severity = Severity.Error, Message = Resources.Calculations.GeneralDataIncompatible, Property = string.Empty, StepId = this.Step.Id });
                return false;
            }

            // group by iteration, wavelength and well point
            var dimGroups = sourceRows.GroupBy(row => Tuple.Create(this.ParentItem.IsKinetic ? row.Iteration : 0,
                                                                   this.ParentItem.IsSpectral || this.ParentItem.WavelengthInfo.IsMultiWavelength ? row.EmissionWavelength : 0,
                                                                   this.ParentItem.IsSpectral || this.ParentItem.WavelengthInfo.IsMultiWavelength ? row.ExcitationWavelength : 0,
                                                                   this.ParentItem.IsMultipoint ? row.WellPointX : 0,
                                                                   this.ParentItem.IsMultipoint ? row.WellPointY : 0));

            // A dimension the parent item does not use is keyed as 0, so all its rows fall into
            // one group; a non-kinetic parent, for example, puts every iteration together. A
            // kinetic parent with 3 iterations and 2 samples, each present in every iteration,
            // yields 3 groups here and 6 result rows below. Wavelengths count as a dimension when
            // the parent is spectral or multi-wavelength.
            foreach (var dimGroup in dimGroups)
            {
                // filter all rows of one sample
                var sampleGroups = dimGroup.GroupBy(row => new GroupingKey<Sample>(row.Sample));
                
                // Each sample group yields exactly one result row, keyed by a GroupingKey wrapping
                // the row's Sample.
                foreach (var sampleGroup in sampleGroups)
                {
                    // restrict to non-disabled rows only
                    double averageResult = double.NaN, sdResult = double.NaN, cvResult = double.NaN;
                    
                    // for measurement time use the first in chronological order
                    var earliestValidRow = sampleGroup.Where(r => r.Disabled == false && r.Saturated == false && double.IsNaN(r.Value.Value) == false).OrderBy(r => r.MeasurementTime).FirstOrDefault();
                    // Only rows that are neither disabled nor saturated and whose value is not NaN
                    // feed the statistics. For values 10, 12, a disabled 50 and a NaN, the points
                    // are {10, 12} and the average is 11.
                    var dataPoints = sampleGroup.Where(r => r.Disabled == false && r.Saturated == false && double.IsNaN(r.Value.Value) == false).Select(r => r.Value.Value).ToList();
                    
                    // With no usable point, AVG, SD and CV all stay NaN, and the row is still
                    // emitted.
                    if (dataPoints.Count > 0)
                    {
                        try
                        {
                            averageResult = Statistics.Average(dataPoints.ToArray());
                            sdResult = Statistics.StandardDeviation(dataPoints);
                            cvResult = Statistics.RSD(dataPoints);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }

                    // first result row, equal for every sample
#pragma warning disable SA1008 // Opening parenthesis must be spaced correctly
                    var resultRow = earliestValidRow != null ? ResultRow.Construct<ResultRow, AverageRowSDCVResultRow>(earliestValidRow) : ResultRow.Construct<ResultRow, AverageRowSDCVResultRow>(sampleGroup.First());
#pragma warning restore SA1008 // Opening parenthesis must be spaced correctly
                    // The row is based on the earliest usable row, or on the group's first row
                    // when none is usable; in that case the measurement time becomes NaN.
                    resultRow.MeasurementTime = earliestValidRow != null ? earliestValidRow.MeasurementTime : double.NaN;
                    // The summary counts as disabled or saturated only when every row of the
                    // sample is, so one enabled row keeps it enabled.
                    resultRow.Disabled = sampleGroup.All(r => r.Disabled);
                    resultRow.Saturated = sampleGroup.All(r => r.Saturated);
                    resultRow.AVG = averageResult;
                    resultRow.SD = sdResult;
                    resultRow.CV = cvResult;
                    resultRow.ParentValue = double.NaN;
                    // The row's value carries the average, marked as an AverageValue, with the
                    // unit taken from the group's first row only.
                    resultRow.Value = new ÜberValue
                    {
                        Value = averageResult,
                        ResultValueType = ResultValueTypes.AverageValue,
                        Unit = sampleGroup.First().Value.Unit
                    };

                    targetItem.ResultData.Add(resultRow);
                }
            }

            return true;
        }

        /// <summary>
        /// Generates a debug table of the result rows.
        /// </summary>
        /// <param name="item">Source result item.</param>
        /// <returns>Data table with the debug representation.</returns>
        public override DataTable DebugResultData(ResultItem item)
        {
            // Starts from the base table, whose columns this method fills by name, and appends the
            // three statistic columns.
            DataTable dataTable = base.DebugResultData(item);

            // Sort result data by sample name for debug output
            // sort without cloning (for debug only ! )
            List<ResultRow> sortedResults = new List<ResultRow>();
            sortedResults = item.ResultData.OrderBy(row => row.Sample.Name).ToList();

            try
            {
                DataColumn avgColumn = new DataColumn();
                avgColumn.DataType = Type.GetType("System.Double");
                avgColumn.ColumnName = "AVG";
                dataTable.Columns.Add(avgColumn);

                DataColumn sdColumn = new DataColumn();
                sdColumn.DataType = Type.GetType("System.Double");
                sdColumn.ColumnName = "SD";
                dataTable.Columns.Add(sdColumn);

                DataColumn cvColumn = new DataColumn();
                cvColumn.DataType = Type.GetType("System.Double");
                cvColumn.ColumnName = "CV";
                dataTable.Columns.Add(cvColumn);

                // Clear drops any rows the base call put in the table while keeping the columns,
                // so the table ends up holding only the sorted rows built below.
                dataTable.Clear();
                DataRow dataRow;
                foreach (ResultRow row in sortedResults)
                {
                    dataRow = dataTable.NewRow();

                    dataRow["Plate"] = row.Plate.ToString();
                    dataRow["SampleType"] = row.Sample.SampleType.ToString();
                    dataRow["SampleName"] = row.Sample.Name;
                    dataRow["Replicate"] = row.ReplicateString;
                    dataRow["Disabled"] = row.Disabled;
                    dataRow["Conc."] = row.Concentration;
                    dataRow["Dil.factor"] = row.DilutionFactor;
                    dataRow["WL-Ex"] = row.ExcitationWavelength;
                    dataRow["WL-Em"] = row.EmissionWavelength;
                    dataRow["Iteration"] = row.Iteration;
                    dataRow["P-value"] = row.ParentValue;

                    // Sample group names are joined with '/' and the trailing separator is cut
                    // off, so groups A and B give 'A/B' and no groups give an empty string.
                    string groups = string.Empty;
                    foreach (var grp in row.SampleGroups)
                    {
                        groups += grp.Name + "/";
                    }

                    if (groups.Length > 0)
                    {
                        groups = groups.Remove(groups.Length - 1);
                    }

                    dataRow["Group"] = groups;

                    // A row without a specific blank shows '-' in place of a name.
                    if (row.SpecificBlank == null)
                    {
                        dataRow["Sp.Blank"] = "-";
                    }
                    else
                    {
                        dataRow["Sp.Blank"] = row.SpecificBlank.Name;
                    }

                    if (row.Value != null)
                    {
                        dataRow["C-value"] = row.Value.Value;
                    }
                    else
                    {
                        dataRow["C-value"] = double.NaN;
                    }

                    // The cast assumes every row is an AverageRowSDCVResultRow, as Calculate
                    // produces.
                    AverageRowSDCVResultRow avgRow = (AverageRowSDCVResultRow)row;

                    dataRow["AVG"] = avgRow.AVG;
                    dataRow["SD"] = avgRow.SD;
                    dataRow["CV"] = avgRow.CV;

                    dataTable.Rows.Add(dataRow);
                }
            }
            catch (Exception)
            {
            }

            // A table holding exactly one data row gets a blank second row appended.
            if (dataTable.Rows.Count == 1)
            {
                dataTable.Rows.Add(dataTable.NewRow());
            }

            return dataTable;
        }
        #endregion
    }
}
