/*
 * Subtracts blank readings from measured values inside one calculation step. Calculate validates
 * the input and copies each usable row into a BlankSubtractionResultRow, keeping the input
 * measurement as ParentValue. It then groups the rows by iteration, wavelength pair and well
 * point, as far as the source data varies in them. Within each group, samples that reference a
 * specific blank are handled by PerformSpecificSubtraction, and all other rows by
 * PerformSubtraction, which uses the mean of blanks sharing a sample group. Both write the
 * corrected Value and the BlankValue used on each row.
 */
namespace Brimerel.MIP.Reader.Calculations
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Calculations.Resources;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    #endregion

    /// <summary>
    /// Calculation class for blank subtraction
    /// </summary>
    public partial class BlankSubtraction : CalculationBase
    {
        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Retrieve step parameters
        /// </summary>
        /// <param name="tree">
        /// Tree
        /// </param>
        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);
            // The base call assigns the parent's ResultDataType to Item, so this flag must be set
            // afterwards or it would be overwritten.
            this.Item.SetResultDataType(ResultDataType.BlankSubtraction, false);
        }

        #region Public Methods and Operators

        /// <summary>
        /// Perform blank subtraction
        /// </summary>
        /// <param name="sourceRows">
        /// Input rows
        /// </param>
        /// <param name="targetItem">
        /// Output rows
        /// </param>
        /// <returns>
        /// Output rows
        /// </returns>
        public override bool Calculate(List<ResultRow> sourceRows, ResultItem targetItem)
        {
            // Clearing the errors also drops the default "not calculated" error seeded by the base
            // constructor, so a successful run reports none. Clearing the target keeps a rerun
            // from appending duplicate rows.
            this.Errors.Clear();
            targetItem.ResultData.Clear();

            // Rejected before any rows are built, so the target item stays empty on this failure.
            if (this.Item.IsKinetic && this.Item.IsSpectral)
            {
                this.Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.General,
                    Severity = Severity.Error,
                    Message = Calculations.KineticSpectralDataNotSupported,
                    Property = string.Empty,
                    StepId = this.Step.Id
                });

                return false;
            }
            
            if (this.ParentItem != null && this.ParentItem.ResultDataType.HasFlag(ResultDataType.GeneralData))
            {
                this.Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.General,
                    Severity = Severity.Error,
                    Message = Calculations.GeneralDataIncompatible,
                    Property = string.Empty,
                    StepId = this.Step.Id
                });

                return false;
            }

            // Prepare data
            foreach (ResultRow row in sourceRows)
            {
                // Rows without a sample or replicate get no output row at all.
                if (row.Sample != null && row.Replicate != null)
                {
                    var newRow = ResultRow.Construct<ResultRow, BlankSubtractionResultRow>(row);

                    newRow.ParentValue = row.Value.Value;
                    // NaN marks rows that neither subtraction pass reaches, such as rows in a
                    // group with no referenced specific blank row.
                    newRow.BlankValue = double.NaN;
                    targetItem.ResultData.Add(newRow);
                }
            }

            // Fluororeader Polarization
            if (targetItem.IsPolarization)
            {
                CalculateFluoroPolarization();
            }

            var groupByIteration = true;
            var groupByWavelengths = true;
            var groupByWellPoints = true;
            // Each flag zeroes its key parts when false. A non-kinetic, single-wavelength,
            // single-point parent puts every row under one key (0,0,0,0,0), so all rows form one
            // group.
            if (this.ParentItem != null)
            {
                groupByWavelengths = this.ParentItem.IsSpectral || this.ParentItem.WavelengthInfo.IsMultiWavelength;
                groupByWellPoints = this.ParentItem.IsMultipoint;
                groupByIteration = this.ParentItem.IsKinetic;
            }
            else
            {
                groupByWavelengths = targetItem.IsSpectral || targetItem.WavelengthInfo.IsMultiWavelength;
                groupByWellPoints = targetItem.IsMultipoint;
                groupByIteration = targetItem.IsKinetic;
            }

            // Grouping of wavelengths could be resource heavy; key building might be bad
            var wavelengthGroups = targetItem.ResultData.GroupBy(
                row =>
                    Tuple.Create(
                        groupByIteration
                            ? row.Iteration
                            : 0,
                        groupByWavelengths
                            ? row.EmissionWavelength
                            : 0,
                        groupByWavelengths
                            ? row.ExcitationWavelength
                            : 0,
                        groupByWellPoints
                            ? row.WellPointX
                            : 0,
                        groupByWellPoints
                            ? row.WellPointY
                            : 0));

            // Go through rows for possible specific blank sample
            foreach (var wavelengthGroup in wavelengthGroups)
            {
                // The four queries are deferred and are re-evaluated each time the passes below
                // enumerate them. General blanks also fall into remainSamples, so they get their
                // own group mean subtracted.
                var generalBlanks = wavelengthGroup.Where(r => r.Sample.SampleType == SampleType.Blank && !r.IsSpecificBlank);
                var specificBlanks = wavelengthGroup.Where(r => r.Sample.SampleType == SampleType.Blank && r.IsSpecificBlank);
                var specificSamples = wavelengthGroup.Where(r => r.IsSpecificBlank || r.SpecificBlank != null);
                var remainSamples = wavelengthGroup.Where(r => !r.IsSpecificBlank && r.SpecificBlank == null);

                // The specific set and the remaining set are complements of each other, so each
                // row is written by at most one of the two passes.
                PerformSpecificSubtraction(specificBlanks, specificSamples);
                PerformSubtraction(generalBlanks, remainSamples);
            }

            // Reports success even when groups contain no usable blanks.
            return true;
        }
        
        /// <summary>
        /// Perform subtraction for a row
        /// </summary>
        /// <param name="blanks">List of blanks</param>
        /// <param name="samples">Iteration and wavelength data rows</param>
        private static void PerformSubtraction(IEnumerable<ResultRow> blanks, IEnumerable<ResultRow> samples)
        {
            // Caches one blank mean per distinct sample-group list, with list equality decided by
            // SampleGroupsComparer, so rows sharing groups are averaged once.
            var processedSampleGroups = new Dictionary<List<SampleGroup>, double>(new SampleGroupsComparer());
            double groupMean;
            var meanSum = 0.0;
            var replicateCount = 0;
            var groupBlank = new List<ResultRow>();

            foreach (var row in samples)
            {
                groupBlank.Clear();

                meanSum = 0.0;
                replicateCount = 0;
                groupMean = 0.0;
                
                if (processedSampleGroups.ContainsKey(row.SampleGroups))
                {
                  // Group is already processed, next row in item
                  continue;
                }

                // A blank qualifies if it shares any one group id with the row. Distinct then
                // removes blanks matched through several groups.
                foreach (var group in row.SampleGroups)
                {
                  // Find blanks with all sample groups in the row blank's sample groups
                  groupBlank.AddRange(blanks
                      .Where(r => r.SampleGroups.Exists(g => g.Id == group.Id))
                      .ToList());  // Fixed list of blanks to avoid mid-loop changes
                }
                // Remove duplicates
                groupBlank = groupBlank.Distinct().ToList();

                // Only enabled, unsaturated blanks with a number contribute. For example, blanks
                // 0.10 and 0.14 give a mean of 0.12.
                foreach (var b in groupBlank
                    .Where(
                        b =>
                        !b.Disabled && !b.Saturated
                        && !double.IsNaN(b.ParentValue)))
                {
                    meanSum += b.ParentValue;
                    replicateCount++;
                }

                // With no valid blank the mean stays 0.0, so rows keep their parent value
                // numerically but are still marked as concentration.
                if (replicateCount != 0)
                {
                    groupMean = meanSum / replicateCount;
                }

                processedSampleGroups.Add(row.SampleGroups, groupMean);
            }

            // The second pass can rely on the lookup below, because the first pass stored a mean
            // for every row's group list.
            foreach (var row in samples)
            {
                // Disabled or saturated rows are blanked out rather than corrected.
                if (row == null || row.Disabled || row.Saturated)
                {
                    row.Value.Value = double.NaN;
                    ((BlankSubtractionResultRow)row).BlankValue = double.NaN;
                }
                else
                {
                    groupMean = processedSampleGroups[row.SampleGroups];
                    // With the 0.12 mean, a sample of 0.50 becomes 0.38. The general blanks 0.10
                    // and 0.14 become -0.02 and 0.02.
                    row.Value = new ÜberValue
                    {
                        Value = double.IsNaN(groupMean) ? double.NaN : (row.ParentValue - groupMean),
                        ResultValueType = ResultValueTypes.Concentration
                    };

                    ((BlankSubtractionResultRow)row).BlankValue = groupMean;
                }
            }
        }

        /// <summary>
        /// Perform specific blank subtraction for a row
        /// </summary>
        /// <param name="blanks">List of blanks</param>
        /// <param name="samples">Iteration and wavelength data rows</param>
        private static void PerformSpecificSubtraction(IEnumerable<ResultRow> blanks, IEnumerable<ResultRow> samples)
        {
            foreach (var row in samples)
            {
                // The first pass handles only rows that reference a specific blank. The specific
                // blank rows themselves are set in the second pass.
                if (row.IsSpecificBlank || row.SpecificBlank == null)
                {
                    continue;
                }

                // The referenced blank is looked up only among the specific rows of the same
                // group. A blank sample not flagged as specific is therefore not found.
                var specificBlankRows =
                    samples.Where(
                        r =>
                        r.Sample.Id == row.SpecificBlank.Id)
                        .ToList();
                var validBlankRows = specificBlankRows.Where(r => !(r.Disabled || r.Saturated || double.IsNaN(r.ParentValue) || double.IsInfinity(r.ParentValue))).ToList();
                // Prefers a valid replicate and falls back to any replicate, so an invalid blank
                // can still be chosen below.
                var specificBlankRow = validBlankRows.FirstOrDefault() ?? specificBlankRows.FirstOrDefault();

                // Rows whose blank has no row in this group are left untouched here.
                if (specificBlankRow == null)
                {
                    continue;
                }

                // An unusable sample yields NaN and is typed as a plain value rather than a
                // concentration.
                if (row.Disabled || row.Saturated || double.IsNaN(row.ParentValue) || double.IsInfinity(row.ParentValue))
                {
                    row.Value.Value = double.NaN;
                    ((BlankSubtractionResultRow)row).BlankValue = double.NaN;
                    row.Value.ResultValueType = ResultValueTypes.Value;
                }
                else if (specificBlankRow.Disabled || specificBlankRow.Saturated || double.IsNaN(specificBlankRow.ParentValue)
                         || double.IsInfinity(specificBlankRow.ParentValue))
                {
                    // This branch is reached only when no blank replicate was valid. The sample
                    // then keeps its own value, with a blank of 0.
                    row.Value.Value = row.ParentValue;
                    ((BlankSubtractionResultRow)row).BlankValue = 0.0;
                    row.Value.ResultValueType = ResultValueTypes.Concentration;
                }
                else
                {
                    // Subtracts the mean of all valid blank replicates, not only the chosen row.
                    // For example, replicates 0.20 and 0.30 average 0.25, so a sample of 0.90
                    // becomes 0.65.
                    row.Value = new ÜberValue
                    {
                        Value = row.ParentValue - validBlankRows.Average(r => r.ParentValue),
                        ResultValueType = ResultValueTypes.Concentration
                    };
                    ((BlankSubtractionResultRow)row).BlankValue = validBlankRows.Average(r => r.ParentValue);
                }
            }

            // Specific blank rows are corrected against themselves, not against the replicate
            // mean.
            foreach (var row in samples)
            {
                if (row.IsSpecificBlank == false)
                {
                    continue;
                }

                if (row.Disabled || row.Saturated || double.IsNaN(row.ParentValue) || double.IsInfinity(row.ParentValue))
                {
                    row.Value.Value = double.NaN;
                    ((BlankSubtractionResultRow)row).BlankValue = double.NaN;
                    row.Value.ResultValueType = ResultValueTypes.Value;
                }
                else
                {
                    // Each valid blank reads 0 after subtraction and records its own value as the
                    // blank.
                    row.Value = new ÜberValue { Value = 0.0, ResultValueType = ResultValueTypes.Concentration };
                    ((BlankSubtractionResultRow)row).BlankValue = row.ParentValue;
                }
            }
        }
        #endregion
    }
}
